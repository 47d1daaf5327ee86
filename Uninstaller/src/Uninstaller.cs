/*
 * Removes what Setup and the launcher wrote. It runs from the install folder, where
 * JalbeTro.Installation.Register placed it: ONIX.exe and the launcher's app folder beside it, the
 * ONIX.lnk shortcuts in the Programs and desktop folders, and the uninstall key. Windows asks the
 * user before it starts an uninstaller, so there is no dialog here.
 */
using System; using System.IO; using System.Linq; using System.Reflection; using Microsoft.Win32;
static class Uninstaller {
 [STAThread] static void Main(){string self=Assembly.GetExecutingAssembly().Location;Remove(Path.GetDirectoryName(self),Environment.GetFolderPath(Environment.SpecialFolder.Programs),Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
  // Windows cannot delete a running program, so there the uninstaller's own file stays behind.
  try{File.Delete(self);}catch(UnauthorizedAccessException){}catch(IOException){}
  string folder=Path.GetDirectoryName(self);if(!Directory.EnumerateFileSystemEntries(folder).Any())Directory.Delete(folder);}
 /// <summary>
 /// A shortcut folder that resolves to the empty string (no such folder on this system) is skipped.
 /// </summary>
 static void Remove(string folder,params string[] shortcutFolders){File.Delete(Path.Combine(folder,"ONIX.exe"));if(Directory.Exists(Path.Combine(folder,"app")))Directory.Delete(Path.Combine(folder,"app"),true);foreach(string f in shortcutFolders.Where(f=>f!=""))File.Delete(Path.Combine(f,"ONIX.lnk"));Registry.CurrentUser.DeleteSubKeyTree(JalbeTro.Installation.RegistryPath,false);}
}
