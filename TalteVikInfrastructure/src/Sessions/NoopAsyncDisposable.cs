/*
 * Shared IAsyncDisposable whose DisposeAsync does nothing; the private constructor leaves Instance
 * as the only instance.
 */
namespace TalteVik.Infrastructure.Sessions
{
    internal sealed class NoopAsyncDisposable : IAsyncDisposable
    {
        public static readonly IAsyncDisposable Instance = new NoopAsyncDisposable();

        private NoopAsyncDisposable()
        {
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
