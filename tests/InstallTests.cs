/*
 * Installing from the installer window, under Mono with the runtime folders laid out as
 * stubs/runtimes.sh does, and uninstalling with the installed "Uninstall ONIX.exe".
 */
extern alias setup;
using System; using System.IO; using System.Net; using System.Threading; using System.Windows.Forms; using Microsoft.Win32; using Xunit;
using Installation = setup::JalbeTro.Installation;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
public class InstallTests : IDisposable {
 readonly string root=Programs.NewFolder(),folder,cwd=Environment.CurrentDirectory;
 /// <summary>
 /// Under Mono the desktop runtime is looked for relative to the working directory and WebView2
 /// under XDG_DATA_HOME, so both point into this test's own folder.
 /// </summary>
 public InstallTests(){folder=Path.Combine(root,"ONIX");Environment.CurrentDirectory=root;Environment.SetEnvironmentVariable("XDG_DATA_HOME",Path.Combine(root,"data"));}
 public void Dispose(){Environment.CurrentDirectory=cwd;Environment.SetEnvironmentVariable("XDG_DATA_HOME",null);Registry.CurrentUser.DeleteSubKeyTree(Installation.RegistryPath,false);}
 internal static void LayRuntimes(string root){foreach(var f in new[]{Path.Combine(root,"dotnet","shared","Microsoft.WindowsDesktop.App","9.0.0","PresentationFramework.dll"),Path.Combine(root,"data","Microsoft","EdgeWebView","Application","120.0.0.0","msedgewebview2.exe")}){Directory.CreateDirectory(Path.GetDirectoryName(f));File.WriteAllText(f,"");}}
 /// <summary>
 /// Presses Install and pumps messages until the worker hands the buttons back.
 /// </summary>
 string Install(){using(var form=new setup::InstallerForm()){form.InstallFolder=folder;form.Show();form.InstallButton.PerformClick();Assert.False(form.ChangeButton.Enabled);for(int i=0;i<1500&&!form.InstallButton.Enabled;i++){Application.DoEvents();Thread.Sleep(20);}Assert.True(form.InstallButton.Enabled);Assert.False(form.Completed);return form.Status;}}
 [Fact] public void InstallThenUninstall(){LayRuntimes(root);string exe=Path.Combine(folder,"ONIX.exe"),uninstaller=Path.Combine(folder,Installation.UninstallerName);
  // Mono has no COM, so the shortcut step is the one that fails, after everything before it.
  Assert.NotEqual("Installing ONIX.",Install());Assert.True(File.Exists(exe));Assert.True(File.Exists(uninstaller));using(var key=Registry.CurrentUser.OpenSubKey(Installation.RegistryPath)){Assert.Equal(folder,key.GetValue("InstallLocation"));Assert.Equal("\""+uninstaller+"\"",key.GetValue("UninstallString"));Assert.Equal("1.0.0",key.GetValue("DisplayVersion"));}
  var newer=File.ReadAllBytes(Path.Combine(Programs.Folder,"xunit.core.dll"));File.WriteAllBytes(exe,newer);Install();Assert.Equal(newer,File.ReadAllBytes(exe));
  Directory.CreateDirectory(Path.Combine(folder,"app"));File.WriteAllText(Path.Combine(folder,"app","studio.exe"),"");Assert.Equal(0,Programs.Run(uninstaller));Assert.False(Directory.Exists(folder));Assert.Null(Registry.CurrentUser.OpenSubKey(Installation.RegistryPath));}
 /// <summary>
 /// With no runtime present Ensure goes to Microsoft's servers; a proxy that refuses every
 /// connection makes that download fail here, and its message reaches Status.
 /// </summary>
 [Fact] public void EnsureFailureReachesStatus(){var proxy=WebRequest.DefaultWebProxy;WebRequest.DefaultWebProxy=new WebProxy("http://127.0.0.1:9");try{Assert.Contains("refused",Install(),StringComparison.OrdinalIgnoreCase);Assert.False(Directory.Exists(folder));}finally{WebRequest.DefaultWebProxy=proxy;}}
}
