/*
 * Records the application in the current user's uninstall list in the registry and places an
 * uninstaller in the install folder. Register copies the uninstaller first and then writes the
 * values built by RegistrationValues. ExistingFolder reads InstallLocation back from the same key,
 * but only when the stored ProductId matches, so a key written by another program is ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace JalbeTro {
  internal static class Installation {
    internal const string RegistryPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\ONIX";
    internal const string ProductId = "ONIX.SelvoRa";
    internal const string UninstallerName = "Uninstall ONIX.exe";
    /// <summary>
    /// Returns fallback when the key is missing, when its ProductId differs, or when it has no
    /// InstallLocation.
    /// </summary>
    internal static string ExistingFolder(string fallback) {
      using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath)) return key != null && (string)key.GetValue("ProductId", "") == ProductId ? (string)key.GetValue("InstallLocation", fallback) : fallback;
    }
    internal static void Register(string source, string folder, string version) { Register(source, folder, version, RegistryPath); }
    /// <summary>
    /// The uninstaller is copied before the key is written, so a failed copy leaves no registry
    /// entry pointing at a missing file.
    /// </summary>
    internal static void Register(string source, string folder, string version, string registryPath) {
      CopyUninstaller(source, folder);
      using (var key = Registry.CurrentUser.CreateSubKey(registryPath))
        foreach (var value in RegistrationValues(folder, version)) key.SetValue(value.Key, value.Value, value.Value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
    }
    /// <summary>
    /// The copy is skipped when source already is the destination, compared without regard to case.
    /// Otherwise the file goes to a temporary name in the same folder and then replaces or moves
    /// onto the destination, so a failed copy never leaves a partial uninstaller.
    /// </summary>
    internal static void CopyUninstaller(string source, string folder) {
      folder = Path.GetFullPath(folder);
      Directory.CreateDirectory(folder);
      var destination = Path.Combine(folder, UninstallerName);
      if (!string.Equals(Path.GetFullPath(source), destination, StringComparison.OrdinalIgnoreCase)) {
        var temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { File.Copy(source, temporary); if (File.Exists(destination)) File.Replace(temporary, destination, null); else File.Move(temporary, destination); }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
      }
    }
    internal static Dictionary<string, object> RegistrationValues(string folder, string version) {
      folder = Path.GetFullPath(folder);
      // Both paths are quoted because the uninstaller's name contains spaces. DisplayIcon also
      // carries the ",0" icon index after the quoted path.
      return new Dictionary<string,object>{{"ProductId", ProductId}, {"DisplayName", "ONIX"}, {"DisplayVersion", version}, {"Publisher", "ONIX"}, {"InstallLocation", folder}, {"DisplayIcon", "\"" + Path.Combine(folder, "ONIX.exe") + "\",0"}, {"UninstallString", "\"" + Path.Combine(folder, UninstallerName) + "\""}, {"NoModify", 1}, {"NoRepair", 1}};
    }
  }
}
