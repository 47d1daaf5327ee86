/*
 * Runs the built programs as a user does, each in its own process; under Mono a managed .exe is
 * started through the runtime.
 */
using System; using System.Diagnostics; using System.IO;
static class Programs {
 internal static string Folder{get{return AppDomain.CurrentDomain.BaseDirectory;}}
 internal static string NewFolder(){string f=Path.Combine(Path.GetTempPath(),"onix-test-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(f);return f;}
 internal static int Run(string exe,params string[] args){var start=new ProcessStartInfo(Path.Combine(Folder,exe),string.Join(" ",Array.ConvertAll(args,a=>"\""+a+"\""))){UseShellExecute=false,RedirectStandardError=true,RedirectStandardOutput=true};using(var p=Process.Start(start)){p.StandardOutput.ReadToEnd();p.StandardError.ReadToEnd();if(!p.WaitForExit(120000)){p.Kill();throw new TimeoutException(exe);}return p.ExitCode;}}
}
