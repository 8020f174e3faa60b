// The start: boots the app's launcher activity on the stand-in device and reads device commands from standard input.
using System;
using Android.StandIn;

var device = new Device(args.Length > 0 ? args[0] : "device-data", typeof(VirtualBuzzer.Android.MainActivity).Assembly);
device.Launch();
Shell.Run(Console.In, Console.Out);
