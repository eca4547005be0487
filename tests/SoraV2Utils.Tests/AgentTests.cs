using EasyPipes;
using SoraV2Utils_Agent;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoraV2Utils.Tests
{
    public class AgentTests
    {
        private const string Toast = "<toast><visual><binding template=\"ToastGeneric\"><text>Battery low</text><text>Charge your mouse</text></binding></visual></toast>";

        // Run by ExitEndsTheService in a process of its own, since Exit ends the process.
        static void Main()
        {
            new ServiceIPC().Exit();
        }

        private static Process Mono(string program, params string[] args)
        {
            // Standard output is redirected so that a test can read what the child printed. The
            // working directory is the test's base directory, so bare program names resolve to the
            // executables beside the test assembly.
            var info = new ProcessStartInfo("mono", program + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            Process process = Process.Start(info);
            // The 1.5 s pause gives the child time to open its pipe or port before the test talks
            // to it.
            Thread.Sleep(1500);
            return process;
        }

        private static Process StartService()
        {
            return Mono("SoraV2Utils_Service.exe", "57", "1", "135");
        }

        private static void End(Process process)
        {
            // Only a process still running is killed, so finally blocks can end a process that a
            // test already ended or that exited by itself.
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        private static string CaptureConsole(Action action)
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
                // Output written shortly after the action returns, for example from a pipe server
                // thread, is still captured before Console.Out is restored.
                Thread.Sleep(200);
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        private static object CallPrivate(Type type, string name, params object[] args)
        {
            MethodInfo method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            // An instance method gets an object made without running any constructor, so the type
            // (a form, for instance) is never really built; a static method gets null.
            return method.Invoke(method.IsStatic ? null : FormatterServices.GetUninitializedObject(type), args);
        }

        [Fact]
        public void AgentStartsServesToastsAndExitsWhenTheServiceStops()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // The agent starts with the same configuration file as the test assembly.
            File.Copy(Path.Combine(directory, "SoraV2Utils.Tests.exe.config"), Path.Combine(directory, "SoraV2Utils_Agent.exe.config"), true);
            Process service = StartService();
            Process release = Mono("ReleaseServer.exe", "8766", "1.0.0.0");
            Process agent = Mono("SoraV2Utils_Agent.exe");
            try
            {
                var notifier = new Client("SoraV2UtilsNotifcation").GetServiceProxy<IToastNotification>();
                // Each failed connect costs the client's 1000 ms timeout while the agent's pipe is
                // not yet listening. After attempt 20 the TimeoutException is no longer caught,
                // and the test fails.
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        notifier.SendToastNotification(Toast, "SoraV2 Utils");
                        break;
                    }
                    catch (TimeoutException) when (attempt < 20)
                    {
                    }
                }
                Assert.False(agent.HasExited);

                End(service);
                Assert.True(agent.WaitForExit(10000));
                Assert.Equal(1, agent.ExitCode);
                Assert.Contains("Battery low / Charge your mouse", agent.StandardOutput.ReadToEnd());
            }
            finally
            {
                End(agent);
                End(release);
                End(service);
            }
        }

        [Fact]
        public void DevicePollReadsTheServiceValues()
        {
            Process service = StartService();
            try
            {
                // The poll runs in this process, and the static values it sets are still readable
                // after the service is killed.
                ServiceIPC.GetDeviceDataFromService();
            }
            finally
            {
                End(service);
            }
            Assert.Equal(57, ServiceIPC.DeviceStatus.Battery);
            Assert.Equal(1, ServiceIPC.DeviceStatus.Charging);
            Assert.Equal(1, ServiceIPC.DeviceStatus.Online);
            Assert.Equal(135, ServiceIPC.BatteryRuntime);

            // With the service gone the poll logs the failure and keeps the last values.
            string output = CaptureConsole(ServiceIPC.GetDeviceDataFromService);
            Assert.Contains("Error fetching device data: ", output);
            Assert.Equal(57, ServiceIPC.DeviceStatus.Battery);
        }

        [Fact]
        public void CallWithoutServerTimesOut()
        {
            // No server listens on this name, so Connect gives up after 1000 ms, and the proxy
            // rethrows the TimeoutException to the caller.
            Assert.Throws<TimeoutException>(() => new Client("SoraV2UtilsNoServer").GetServiceProxy<IMouseData>().GetBatteryRuntime());
        }

        [Fact]
        public void IconIsDrawnForOneToThreeCharacters()
        {
            // The icon must be 32×32 and must have at least one pixel with nonzero alpha. The two
            // calls after it check that empty text and four-character text are rejected.
            using (Icon icon = DynamicIcon.CreateIcon("57", Color.White, new Font(new FontFamily("Arial"), 32.0f)))
            using (Bitmap bitmap = icon.ToBitmap())
            {
                Assert.Equal(new Size(32, 32), icon.Size);
                bool drawn = false;
                for (int x = 0; x < 32; x++)
                {
                    for (int y = 0; y < 32; y++)
                    {
                        drawn |= bitmap.GetPixel(x, y).A > 0;
                    }
                }
                Assert.True(drawn);
            }
            Assert.Throws<ArgumentException>(() => DynamicIcon.CreateIcon("", Color.White, SystemFonts.IconTitleFont));
            Assert.Throws<ArgumentException>(() => DynamicIcon.CreateIcon("1000", Color.White, SystemFonts.IconTitleFont));
        }

        [Theory]
        [InlineData(135, "2 hours 15 minutes")]
        [InlineData(61, "1 hour 1 minute")]
        [InlineData(45.9, "45 minutes")]
        [InlineData(-1, "No data yet")]
        public void RuntimeIsFormattedForTheMenu(double minutes, string expected)
        {
            // 135 minutes splits into 2 hours 15 minutes, 61 gives the singular forms, 45.9 is cut
            // to 45 rather than rounded, and a negative value means no data.
            Assert.Equal(expected, CallPrivate(typeof(TrayIconForm), "FormatBatteryRuntime", minutes));
        }

        [Fact]
        public void ExitEndsTheService()
        {
            Process service = StartService();
            Process exit = Mono("SoraV2Utils.Tests.exe");
            try
            {
                Assert.True(exit.WaitForExit(10000));
                Assert.Equal(1, exit.ExitCode);
                Assert.True(service.WaitForExit(5000));
            }
            finally
            {
                End(exit);
                End(service);
            }
        }

        [Fact]
        public void UpdateCheckAsksNothingForTheRunningVersionAndLogsAMissingServer()
        {
            Assert.Contains("Error checking for update: ", CaptureConsole(UpdateCheck.CheckUpdate));
            Process release = Mono("ReleaseServer.exe", "8766", "1.0.0.0");
            try
            {
                Assert.True(Task.Run(() => UpdateCheck.CheckUpdate()).Wait(10000));
            }
            finally
            {
                End(release);
            }
        }

        [Theory]
        [InlineData("1.0.0.0", "1.1.0.0", true)]
        [InlineData("1.0.0.0", "1.0.0.0", false)]
        [InlineData("1.1.0.0", "1.0.0.0", false)]
        public void VersionIsLowerOnlyBeforeTheRelease(string current, string release, bool lower)
        {
            // Only a strictly older current version counts as lower: an equal or newer one gives
            // false.
            Assert.Equal(lower, CallPrivate(typeof(UpdateCheck), "IsVersionLower", current, release));
        }

        [Fact]
        public void ToastReachesTheNotifierAndBadXmlFails()
        {
            // The pipe name differs from the agent's, and NotificationSender runs in this process,
            // so Show prints into the captured console.
            var server = new Server("SoraV2UtilsToastTest");
            server.RegisterService<IToastNotification>(new NotificationSender());
            server.Start();
            var notifier = new Client("SoraV2UtilsToastTest").GetServiceProxy<IToastNotification>();
            try
            {
                string output = CaptureConsole(() => notifier.SendToastNotification(Toast, "SoraV2 Utils"));
                Assert.Contains("SoraV2 Utils", output);
                Assert.Contains("Battery low / Charge your mouse", output);
                // The malformed XML fails on the server side, and its message comes back as an
                // error reply. The proxy turns that reply into an InvalidOperationException, and
                // ThrowsAny accepts it.
                Assert.ThrowsAny<Exception>(() => notifier.SendToastNotification("<toast><text>", "SoraV2 Utils"));
            }
            finally
            {
                // Stop disposes the listening pipe, and because running is already false, the
                // serve loop ends without logging.
                server.Stop();
            }
        }

        [Fact]
        public void MonitorRaisesServiceStoppedOnceTheServiceEnds()
        {
            Process service = StartService();
            var stopped = new ManualResetEventSlim();
            new ServiceMonitor("SoraV2Utils_Service").ServiceStopped += (sender, e) => stopped.Set();
            try
            {
                // No event may come during 2.5 s while the service runs, and one must come within
                // 5 s after it is killed.
                Assert.False(stopped.Wait(2500));
            }
            finally
            {
                End(service);
            }
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public void UninstallReachesBeforeUninstall()
        {
            // Uninstalls through Mono's installutil at this fixed path and expects exit code 1
            // within 20 s.
            Process uninstall = Mono("/usr/lib/mono/4.5/installutil.exe", "/u", "SoraV2BatteryHelperNotification.dll");
            Assert.True(uninstall.WaitForExit(20000));
            Assert.Equal(1, uninstall.ExitCode);
        }
    }
}
