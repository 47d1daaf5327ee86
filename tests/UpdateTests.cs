/*
 * The launcher's update job, run through its own window against the update server stand-in in
 * stubs/UpdateServer, which serves a folder holding a small studio program; and its close button.
 */
extern alias launcher;
using System; using System.CodeDom.Compiler; using System.Diagnostics; using System.IO; using System.Linq; using System.Net; using System.Net.Sockets; using System.Security.Cryptography; using System.Threading; using System.Windows.Forms; using Xunit;
using UpdateForm = launcher::UpdateForm; using Updater = launcher::JalbeTro.Updater;
public class UpdateTests : IDisposable {
 readonly string root=Programs.NewFolder(),launcherFolder,studio,output,cwd=Environment.CurrentDirectory;Process server;
 /// <summary>
 /// The studio appends a line to started.txt in its working directory, the app folder.
 /// </summary>
 public UpdateTests(){launcherFolder=Path.Combine(root,"ONIX");studio=Path.Combine(root,"studio");output=Path.Combine(root,"server");Directory.CreateDirectory(launcherFolder);Directory.CreateDirectory(studio);Environment.CurrentDirectory=root;Environment.SetEnvironmentVariable("XDG_DATA_HOME",Path.Combine(root,"data"));InstallTests.LayRuntimes(root);
  using(var compiler=CodeDomProvider.CreateProvider("CSharp")){var result=compiler.CompileAssemblyFromSource(new CompilerParameters{GenerateExecutable=true,OutputAssembly=Path.Combine(studio,"Studio.exe")},"static class Studio{static void Main(){System.IO.File.AppendAllText(\"started.txt\",\"started\\n\");}}");Assert.Empty(result.Errors);}}
 public void Dispose(){Stop();Environment.CurrentDirectory=cwd;Environment.SetEnvironmentVariable("XDG_DATA_HOME",null);Environment.SetEnvironmentVariable("ONIX_UPDATE_URL",null);Environment.SetEnvironmentVariable("ONIX_UPDATE_KEY",null);}
 void Stop(){if(server==null)return;server.Kill();server.WaitForExit();server.Dispose();server=null;}
 /// <summary>
 /// Starts the stand-in on a free port with the given version and points the launcher's settings at it.
 /// </summary>
 void Serve(string version){Stop();var probe=new TcpListener(IPAddress.Loopback,0);probe.Start();int port=((IPEndPoint)probe.LocalEndpoint).Port;probe.Stop();
  server=Process.Start(new ProcessStartInfo(Path.Combine(Programs.Folder,"UpdateServer.exe"),string.Join(" ",studio,version,"Studio.exe",port,output)){UseShellExecute=false,RedirectStandardOutput=true});string line;while((line=server.StandardOutput.ReadLine())!=null&&!line.StartsWith("Serving")){}Assert.NotNull(line);
  Environment.SetEnvironmentVariable("ONIX_UPDATE_URL","http://127.0.0.1:"+port+"/");Environment.SetEnvironmentVariable("ONIX_UPDATE_KEY",File.ReadAllText(Path.Combine(output,"public-key.xml")));}
 /// <summary>
 /// Pumps messages until the window closes (null) or shows its error card (the message).
 /// </summary>
 static string Wait(UpdateForm form){for(int i=0;i<1500&&!form.IsDisposed&&!form.RetryButton.Visible;i++){Application.DoEvents();Thread.Sleep(20);}Assert.True(form.IsDisposed||form.RetryButton.Visible);return form.IsDisposed?null:form.StatusText;}
 string Run(Action<UpdateForm> whenFailed=null){var form=new UpdateForm();Updater.Attach(form,launcherFolder);form.Show();var message=Wait(form);if(message!=null&&whenFailed!=null){whenFailed(form);message=Wait(form);}if(!form.IsDisposed)form.Close();return message;}
 string App(string name){return Path.Combine(launcherFolder,"app",name);}
 string[] Started(){for(int i=0;i<500&&!File.Exists(App("started.txt"));i++)Thread.Sleep(20);Thread.Sleep(200);return File.ReadAllLines(App("started.txt"));}
 [Fact] public void UpdateThenOpenTheStudio(){Serve("2.0");Assert.Null(Run());Assert.True(File.Exists(App("Studio.exe")));Assert.Single(Started());Assert.Contains("version=2.0",File.ReadAllText(App("manifest.txt")));
  // The same version again: nothing is downloaded, so app and its started.txt stay.
  Assert.Null(Run());Assert.Equal(2,Started().Length);}
 /// <summary>
 /// A signature under another key and a package that differs from its manifest both end on the
 /// error card with version 1 left whole; Try again with both right installs version 2.
 /// </summary>
 [Fact] public void BadSignatureOrPackageKeepsTheOldApp(){Serve("1.0");Assert.Null(Run());Serve("2.0");string key=Environment.GetEnvironmentVariable("ONIX_UPDATE_KEY"),package=Path.Combine(output,"onix-2.0.zip");byte[] good=File.ReadAllBytes(package);
  using(var other=RSA.Create())Environment.SetEnvironmentVariable("ONIX_UPDATE_KEY",other.ToXmlString(false));Assert.Contains("not signed",Run());Assert.Contains("version=1.0",File.ReadAllText(App("manifest.txt")));
  Environment.SetEnvironmentVariable("ONIX_UPDATE_KEY",key);var bad=(byte[])good.Clone();bad[bad.Length/2]^=1;File.WriteAllBytes(package,bad);
  Assert.Null(Run(form=>{Assert.Contains("damaged",form.StatusText);Assert.Contains("version=1.0",File.ReadAllText(App("manifest.txt")));Assert.Equal(new[]{"Studio.exe","manifest.txt","started.txt"},Directory.GetFiles(App("")).Select(Path.GetFileName).OrderBy(n=>n,StringComparer.Ordinal));File.WriteAllBytes(package,good);form.RetryButton.PerformClick();}));
  Assert.Contains("version=2.0",File.ReadAllText(App("manifest.txt")));Assert.Single(Started());Assert.Equal(new[]{"ONIX","data","dotnet","server","studio"},Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(n=>n,StringComparer.Ordinal));}
}
/// <summary>
/// Minimize and maximize need a window manager, which Xvfb alone lacks; they were tried by hand.
/// </summary>
public class WindowButtonTests {
 [Fact] public void CloseButtonClosesTheWindow(){var form=new UpdateForm();form.Show();Application.DoEvents();form.Controls.OfType<launcher::SetupButton>().Single(b=>b.Glyph==3).PerformClick();Assert.True(form.IsDisposed);}
}
