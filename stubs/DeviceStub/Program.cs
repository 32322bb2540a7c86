/*
 * Stands in for the servo motor driver (a device that cannot be attached here): the console
 * program. It answers the driver protocol on TCP (default 127.0.0.1:10001; stubs/run-device.sh
 * bridges it to /dev/ttyUSB0 with socat) with real state, and reads tester commands on stdin:
 *   power off | power on | power cycle [ms] | alarm <code> [sub] (also "raise alarm ...") | status | help | quit
 * Options: --port N  --host H  --fw 3.03.02|3.02.01|3.01.02|3.02.03B|4.01|2.20  --state-dir DIR
 *          --log FILE  --quiet  --write-port N  --write-link /dev/ttyUSB1 (MC300 firmware write port)
 */
using System.Globalization;

namespace TalteVik.DeviceStub;

public static class Program
{
    public static int Main(string[] args)
    {
        var opt = new DeviceOptions();
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + args[i]);
                switch (args[i])
                {
                    case "--port": opt.Port = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--host": opt.Host = Next(); break;
                    case "--fw": opt.Firmware = Next(); break;
                    case "--state-dir": opt.StateDir = Next(); break;
                    case "--log": opt.LogPath = Next(); break;
                    case "--quiet": opt.Quiet = true; break;
                    case "--write-port": opt.WritePort = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--write-link": opt.WriteLink = Next(); break;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            DeviceProfile.Resolve(opt.Firmware);
        }
        catch (Exception e) when (e is ArgumentException or FormatException)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(Usage);
            return 2;
        }

        opt.LogPath ??= Path.Combine(opt.StateDir, "device.log");
        using var host = new DeviceHost(opt, new DeviceLog(opt.LogPath, opt.Quiet));
        host.Start();
        Console.WriteLine("log: " + Path.GetFullPath(opt.LogPath) + "  (type 'help' for commands)");

        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            if (w[0] == "raise") w = w.Skip(1).ToArray();
            try
            {
                switch (w[0])
                {
                    case "power" when w.Length > 1 && w[1] == "off": host.PowerOff(); break;
                    case "power" when w.Length > 1 && w[1] == "on": host.PowerOn(); break;
                    case "power" when w.Length > 1 && w[1] == "cycle":
                        host.PowerOff();
                        Thread.Sleep(w.Length > 2 ? int.Parse(w[2], CultureInfo.InvariantCulture) : 2000);
                        host.PowerOn();
                        break;
                    case "alarm" when w.Length > 1:
                        host.RaiseAlarm(int.Parse(w[1], CultureInfo.InvariantCulture), w.Length > 2 ? int.Parse(w[2], CultureInfo.InvariantCulture) : 0);
                        break;
                    case "status": Console.WriteLine(host.Describe()); break;
                    case "quit":
                    case "exit": return 0;
                    default: Console.WriteLine(Commands); break;
                }
            }
            catch (FormatException)
            {
                Console.WriteLine(Commands);
            }
        }

        // stdin closed (started in the background): keep answering until killed.
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    private const string Commands =
        "commands: power off | power on | power cycle [ms] | alarm <code 1-32> [sub] | status | quit";

    private const string Usage =
        "DeviceStub (stand-in motor driver)\n" +
        "  --port N (10001)  --host H (127.0.0.1)  --fw 3.03.02|3.02.01|3.01.02|3.02.03B|4.01|2.20\n" +
        "  --state-dir DIR (device-state)  --log FILE (DIR/device.log)  --quiet\n" +
        "  --write-port N (any free)  --write-link PATH (MC300: socat link made when the setup program runs)\n" +
        Commands;
}
