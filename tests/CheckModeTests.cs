/*
 * The hidden modes of Setup and the launcher, started as programs: payload hash, static and live
 * installer screens, the update screens and the installer verification child.
 */
using System; using System.IO; using System.Linq; using System.Security.Cryptography; using Xunit;
public class CheckModeTests {
 [Fact] public void PayloadHashIsTheLauncherBuild(){string d=Programs.NewFolder(),o=Path.Combine(d,"hash.txt");Assert.Equal(0,Programs.Run("SelvoRa.Setup.exe","--verify-payload",o));using(var h=SHA256.Create())Assert.Equal(string.Concat(h.ComputeHash(File.ReadAllBytes(Path.Combine(Programs.Folder,"StudioLauncher.exe"))).Select(b=>b.ToString("x2"))),File.ReadAllText(o));}
 /// <summary>
 /// Mono has no COM, so the static check stops at the shortcut step after writing the launcher.
 /// </summary>
 [Fact] public void StaticInstallerCheckReachesTheShortcutStep(){string d=Programs.NewFolder();Programs.Run("SelvoRa.Setup.exe","--verify-ui",d);foreach(var f in new[]{"installer.png","installer-progress.png","installer-installed.png","installer-compact.png",Path.Combine("chosen folder","ONIX.exe")})Assert.True(File.Exists(Path.Combine(d,f)),f);}
 [Fact] public void LiveInstallerCheckPasses(){string d=Programs.NewFolder();Assert.Equal(0,Programs.Run("SelvoRa.Setup.exe","--verify-live-ui",d));Assert.False(File.Exists(Path.Combine(d,"live-error.txt")));Assert.True(File.Exists(Path.Combine(d,"live-validation.txt")));}
 [Fact] public void UpdateScreenCheckPasses(){string d=Programs.NewFolder();Assert.Equal(0,Programs.Run("StudioLauncher.exe","--verify-update-ui",d));Assert.True(File.Exists(Path.Combine(d,"launcher-update-validation.txt")));}
 [Fact] public void VerificationChildRefusesWrongHashAndMissingArgument(){string f=Path.Combine(Programs.NewFolder(),"setup.exe");File.WriteAllText(f,"not an installer");Assert.Equal(1,Programs.Run("SelvoRa.Setup.exe","--verify-microsoft-installer",f,new string('a',128)));Assert.Equal(1,Programs.Run("SelvoRa.Setup.exe","--verify-microsoft-installer",f));}
}
