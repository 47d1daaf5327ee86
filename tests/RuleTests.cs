/*
 * The rules that the install and runtime jobs rest on, called in-process through Setup's build.
 */
extern alias setup;
using System; using System.Collections.Generic; using System.Diagnostics; using System.IO; using System.Linq; using System.Text; using System.Threading; using Xunit;
using Prerequisites = setup::JalbeTro.Prerequisites; using Installation = setup::JalbeTro.Installation;
public class RuleTests {
 static string Release(string version,string rid,string url,string hash){return "{\"windowsdesktop\":{\"version\":\""+version+"\",\"files\":[{\"rid\":\""+rid+"\",\"url\":\""+url+"\",\"hash\":\""+hash+"\"}]}}";}
 [Fact] public void SelectDesktopTakesTheHighestQualifyingRelease(){string h=new string('a',128),u="https://builds.dotnet.microsoft.com/r/windowsdesktop-runtime-{0}-win-x64.exe";
  var json="{\"releases\":["+string.Join(",",Release("10.0.1","win-x64",string.Format(u,"10.0.1"),h),Release("10.0.3","win-x64","http://builds.dotnet.microsoft.com/r/a-win-x64.exe",h),Release("10.0.4","win-arm64",string.Format(u,"10.0.4"),h),Release("10.0.5","win-x64",string.Format(u,"10.0.5"),"abc"),Release("11.0.0","win-x64",string.Format(u,"11.0.0"),h),Release("10.0.2","win-x64",string.Format(u,"10.0.2"),h),Release("10.0.0","win-x64",string.Format(u,"10.0.0"),h))+"]}";
  Assert.Equal(string.Format(u,"10.0.2"),Prerequisites.SelectDesktop(Encoding.UTF8.GetBytes(json)).url);Assert.Throws<InvalidDataException>(()=>Prerequisites.SelectDesktop(Encoding.UTF8.GetBytes("{\"releases\":["+Release("9.0.9","win-x64",string.Format(u,"9.0.9"),h)+"]}")));}
 [Fact] public void CopyDownloadChecksLengthAndCap(){var reports=new List<int>();var output=new MemoryStream();Prerequisites.CopyDownload(new MemoryStream(new byte[1000]),output,1000,1000,(p,m)=>reports.Add(p),"m",CancellationToken.None);Assert.Equal(1000,output.Length);Assert.Equal(new[]{0,99,100},reports);
  Assert.Throws<InvalidDataException>(()=>Prerequisites.CopyDownload(new MemoryStream(new byte[1001]),new MemoryStream(),-1,1000,null,"m",CancellationToken.None));Assert.Throws<InvalidDataException>(()=>Prerequisites.CopyDownload(new MemoryStream(new byte[900]),new MemoryStream(),1000,1000,null,"m",CancellationToken.None));}
 [Fact] public void EnsureRequiredInstallsOnlyWhatIsMissingAndChecksAgain(){bool desktop=false;var installed=new List<string>();Prerequisites.EnsureRequired(()=>desktop,()=>true,n=>{installed.Add(n);desktop=true;},CancellationToken.None);Assert.Equal(new[]{"desktop"},installed);
  Assert.Contains("WebView2",Assert.Throws<InvalidOperationException>(()=>Prerequisites.EnsureRequired(()=>true,()=>false,n=>{},CancellationToken.None)).Message);Assert.Throws<OperationCanceledException>(()=>Prerequisites.EnsureRequired(()=>false,()=>false,n=>{},new CancellationToken(true)));}
 [Fact] public void RunVerificationKillsAChildPastItsTimeout(){var seconds=new List<int>();var watch=Stopwatch.StartNew();Assert.Throws<TimeoutException>(()=>Prerequisites.RunVerification(new ProcessStartInfo("sleep","30"){UseShellExecute=false},CancellationToken.None,1500,seconds.Add));Assert.True(watch.ElapsedMilliseconds<10000);Assert.Equal(new[]{0,1},seconds);}
 [Fact] public void RegistrationIsReadBackOnlyForThisProduct(){string folder=Programs.NewFolder(),fallback=Path.Combine(folder,"fallback");var values=Installation.RegistrationValues(folder,"1.2.3");Assert.Equal("\""+Path.Combine(folder,"ONIX.exe")+"\",0",values["DisplayIcon"]);Assert.Equal("\""+Path.Combine(folder,Installation.UninstallerName)+"\"",values["UninstallString"]);
  using(var key=Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Installation.RegistryPath)){key.SetValue("InstallLocation",folder);key.SetValue("ProductId","Other");Assert.Equal(fallback,Installation.ExistingFolder(fallback));key.SetValue("ProductId",Installation.ProductId);}
  try{Assert.Equal(folder,Installation.ExistingFolder(fallback));}finally{Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Installation.RegistryPath);}}
 /// <summary>
 /// xunit.core.dll carries FileVersion 2.9, newer than the embedded launcher's 1.0.
 /// </summary>
 [Fact] public void WriteLauncherKeepsANewerCopyAndReplacesAnOlderOne(){string folder=Programs.NewFolder(),exe=Path.Combine(folder,"ONIX.exe");File.Copy(Path.Combine(Programs.Folder,"xunit.core.dll"),exe);setup::Setup.WriteLauncher(folder);Assert.Equal(File.ReadAllBytes(Path.Combine(Programs.Folder,"xunit.core.dll")),File.ReadAllBytes(exe));
  File.WriteAllText(exe,"old");setup::Setup.WriteLauncher(folder);Assert.Equal(File.ReadAllBytes(Path.Combine(Programs.Folder,"StudioLauncher.exe")),File.ReadAllBytes(exe));Assert.Single(Directory.GetFiles(folder));}
}
