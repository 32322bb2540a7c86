/*
 * Parses $$MP frames as its base does, averaging position over the last five samples.
 */
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.StaticValues;

namespace TalteVik.Domain.Logics
{
    public sealed class Mc200Parser_Fw302_03B : Mc2xxMpParserBase
    {
        public Mc200Parser_Fw302_03B() : base(positionAverageWindow: ParameterSkipCatalog.DefaultPositionAverageWindow) { }
    }
}
