// Starts the stand-in for the M-8080D unit: dotnet run --project stubs/MatrixDevice -- --app 6
// --dev 0x1201 --ver 1 --mcu 1 --ser 1 --name M-8080D --port <p> --reboot <s> --dir <folder>
MatrixDevice.fromArgs(args).start();
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
