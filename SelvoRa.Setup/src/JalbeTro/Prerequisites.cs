/*
 * Makes sure a .NET Desktop Runtime of major version 9 or later and a WebView2 runtime are
 * present, and installs whichever is missing. Ensure passes the two presence checks and Install to
 * EnsureRequired, which checks each runtime, installs it if absent and checks again. Install works
 * in a fresh temporary folder. For the desktop runtime it first picks an installer from
 * Microsoft's release metadata through SelectDesktop, then downloads the installer, has it
 * verified and runs it. Verification runs in a child process started from the entry assembly with
 * the arguments that TryHandleVerification recognises, so that a check that hangs can be killed
 * after a timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace JalbeTro {
  internal static class Prerequisites {
    /// <summary>
    /// These contracts map only the JSON fields that SelectDesktop reads. DataMember takes the
    /// field name as the key, so each field name must match the JSON key exactly, including case.
    /// </summary>
    [DataContract] internal sealed class Metadata { [DataMember] public Release[] releases; }
    [DataContract] internal sealed class Release { [DataMember] public Desktop windowsdesktop; }
    [DataContract] internal sealed class Desktop { [DataMember] public string version; [DataMember] public Installer[] files; }
    [DataContract] internal sealed class Installer { [DataMember] public string rid, url, hash; }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] struct TrustFile { public uint size; [MarshalAs(UnmanagedType.LPWStr)] public string path; public IntPtr handle, subject; }
    [StructLayout(LayoutKind.Sequential)] struct TrustData { public uint size; public IntPtr policy, sip; public uint ui, revocation, choice; public IntPtr file; public uint action; public IntPtr state, url; public uint flags, context; public IntPtr signatureSettings; }
    [DllImport("wintrust.dll", ExactSpelling = true)] static extern int WinVerifyTrust(IntPtr window, [In] ref Guid action, [In] ref TrustData data);
    [DllImport("crypt32.dll", EntryPoint = "CertGetNameStringW", CharSet = CharSet.Unicode)] static extern uint CertGetNameString(IntPtr certificate, uint type, uint flags, IntPtr attribute, StringBuilder value, uint capacity);
    /// <summary>
    /// Takes any folder whose name parses as a version with major 9 or higher and that holds
    /// PresentationFramework.dll. For example, "9.0.1" passes, while "8.0.11" and "10.0.0-rc.1"
    /// fail because of the major version or because TryParse rejects the name.
    /// </summary>
    public static bool HasDesktopRuntime() {
      var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "dotnet", "shared", "Microsoft.WindowsDesktop.App");
      if (!Directory.Exists(root)) return false;
      foreach (var item in Directory.GetDirectories(root)) {
        Version version;
        if (Version.TryParse(Path.GetFileName(item), out version) && version.Major >= 9 && File.Exists(Path.Combine(item, "PresentationFramework.dll"))) return true;
      }
      return false;
    }
    /// <summary>
    /// Missing roots are skipped. A version folder counts only if its name parses as a version with
    /// major above zero and it contains msedgewebview2.exe.
    /// </summary>
    public static bool HasWebView() {
      string[] roots = { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft", "EdgeWebView", "Application"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft", "EdgeWebView", "Application"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "EdgeWebView", "Application") };
      foreach (var root in roots) {
        if (!Directory.Exists(root)) continue;
        foreach (var item in Directory.GetDirectories(root)) {
          Version version;
          if (Version.TryParse(Path.GetFileName(item), out version) && version.Major > 0 && File.Exists(Path.Combine(item, "msedgewebview2.exe"))) return true;
        }
      }
      return false;
    }
    public static void Ensure(Action<int, string> report, CancellationToken token) { EnsureRequired(HasDesktopRuntime, HasWebView, name => Install(name, report, token), token); }
    /// <summary>
    /// Handles desktop before webview and checks for cancellation around each install. The second
    /// has() call turns an installer that exits without leaving the runtime behind into an error
    /// rather than a silent success.
    /// </summary>
    internal static void EnsureRequired(Func<bool> desktop, Func<bool> webView, Action<string> install, CancellationToken token) { token.ThrowIfCancellationRequested(); foreach (var name in new[] { "desktop", "webview" }) { Func<bool> has = name == "desktop" ? desktop : webView; if (!has()) { token.ThrowIfCancellationRequested(); install(name); token.ThrowIfCancellationRequested(); if (!has()) throw new InvalidOperationException("The Microsoft " + (name == "desktop" ? ".NET Desktop Runtime" : "WebView2 Runtime") + " installation did not finish. Restart Windows if requested, then open ONIX again."); } } }
    /// <summary>
    /// Returns the win-x64 installer from the highest release with major version 10. The
    /// installer's URL must be HTTPS on builds.dotnet.microsoft.com and end in -win-x64.exe, and
    /// its hash must be 128 hex digits.
    /// </summary>
    internal static Installer SelectDesktop(byte[] json) {
      Metadata metadata;
      using (var stream = new MemoryStream(json)) metadata = (Metadata)new DataContractJsonSerializer(typeof(Metadata)).ReadObject(stream);
      // The version starts at 0.0, so the first qualifying release is accepted. After that a
      // release replaces it only if its version is strictly higher: given 10.0.2 then 10.0.1, the
      // second is skipped.
      Installer selected = null; var selectedVersion = new Version(0, 0);
      if (metadata != null && metadata.releases != null) {
        foreach (var release in metadata.releases) {
          var desktop = release.windowsdesktop; Version version;
          // A higher release with no qualifying file leaves selectedVersion unchanged, so a lower
          // release later in the list can still be chosen.
          if (desktop == null || !Version.TryParse(desktop.version, out version) || version.Major != 10 || version <= selectedVersion || desktop.files == null) continue;
          foreach (var file in desktop.files) {
            Uri uri;
            if (file.rid != "win-x64" || !Uri.TryCreate(file.url, UriKind.Absolute, out uri) || uri.Scheme != "https" || uri.Host != "builds.dotnet.microsoft.com" || !uri.AbsolutePath.EndsWith("-win-x64.exe", StringComparison.OrdinalIgnoreCase) || !Regex.IsMatch(file.hash ?? "", "^[a-fA-F0-9]{128}$")) continue;
            // Only the first qualifying file of a release is used.
            selected = file; selectedVersion = version; break;
          }
        }
      }
      if (selected == null) throw new InvalidDataException("Microsoft did not provide a stable x64 Desktop Runtime installer.");
      return selected;
    }
    static void Install(string name, Action<int, string> report, CancellationToken token) {
      // The OR adds TLS 1.2 to the enabled protocols and keeps those already set.
      ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
      // A GUID makes the folder unique for each call. The finally block deletes it and ignores any
      // error from the delete.
      var temp = Path.Combine(Path.GetTempPath(), "Obridex-Prerequisites-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(temp);
      try {
        string url, expected = null;
        if (name == "desktop") {
          report(-1, "Checking Microsoft .NET Desktop Runtime downloads.");
          // The metadata is held in memory because path is null, and it is capped at 8388608 bytes
          // (8 MiB).
          var metadata = Download("https://builds.dotnet.microsoft.com/dotnet/release-metadata/10.0/releases.json", null, 8388608, null, "", token);
          var selected = SelectDesktop(metadata); url = selected.url; expected = selected.hash;
        } else { url = "https://go.microsoft.com/fwlink/p/?LinkId=2124703"; }
        var title = name == "desktop" ? ".NET Desktop Runtime" : "Edge WebView2 Runtime";
        var installer = Path.Combine(temp, name + "-setup.exe");
        // The installer is written to disk and capped at 209715200 bytes (200 MiB).
        Download(url, installer, 209715200, report, "Downloading Microsoft " + title + ".", token);
        report(-1, "Verifying Microsoft " + title + ".");
        VerifyMicrosoftInstaller(installer, expected, token, seconds => report(-1, "Verifying Microsoft " + title + ". " + seconds + "s elapsed (30s maximum)."));
        report(-1, "Installing Microsoft " + title + ". Approve Windows if prompted.");
        // Each installer gets its own silent switches. UseShellExecute lets Windows handle the
        // launch, including any approval prompt.
        using (var process = Process.Start(new ProcessStartInfo(installer, name == "desktop" ? "/install /quiet /norestart" : "/silent /install") { UseShellExecute = true })) {
          if (process == null) throw new IOException("The Microsoft installer could not start.");
          process.WaitForExit();
          // Exit codes 0 and 3010 are both accepted; any other code throws.
          if (process.ExitCode != 0 && process.ExitCode != 3010) throw new InvalidOperationException(title + " installer returned code " + process.ExitCode + ". Open ONIX again to retry.");
        }
      } finally { try { Directory.Delete(temp, true); } catch {} }
    }
    static byte[] Download(string url, string path, int maximum, Action<int, string> report, string message, CancellationToken token) {
      // The 30-second limit applies to getting the response and to each read or write.
      var request = (HttpWebRequest)WebRequest.Create(url); request.Timeout = request.ReadWriteTimeout = 30000;
      // Registering Abort on the token lets cancellation interrupt a blocked GetResponse or Read.
      // The registration ends with the using block.
      using (token.Register(request.Abort))
      using (var response = request.GetResponse())
      using (var input = response.GetResponseStream())
      using (Stream output = path == null ? (Stream)new MemoryStream() : File.Create(path)) {
        // ResponseUri is the final address after redirects, so the fwlink redirect must also land
        // on HTTPS.
        if (response.ResponseUri.Scheme != "https") throw new InvalidDataException("Microsoft installer download must use HTTPS.");
        // ContentLength is -1 when the server sends none, so this catches only an oversized
        // declared length. CopyDownload enforces the running total.
        if (response.ContentLength > maximum) throw new InvalidDataException("Microsoft download is too large.");
        CopyDownload(input, output, response.ContentLength, maximum, report, message, token);
        return path == null ? ((MemoryStream)output).ToArray() : null;
      }
    }
    /// <summary>
    /// Copies in 64 KiB chunks and aborts once the byte total exceeds maximum. It reports progress
    /// only when the percent changes and reports 100 only after the checks pass.
    /// </summary>
    internal static void CopyDownload(Stream input, Stream output, long length, int maximum, Action<int, string> report, string message, CancellationToken token) {
      token.ThrowIfCancellationRequested(); if (length > maximum) throw new InvalidDataException("Microsoft download is too large.");
      // A percent of -1 means the progress is indeterminate because the length is unknown.
      int percent = length >= 0 ? 0 : -1;
      if (report != null) report(percent, message);
      var buffer = new byte[65536]; int bytes; long total = 0;
      while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0) {
        token.ThrowIfCancellationRequested(); total += bytes;
        if (total > maximum) throw new InvalidDataException("Microsoft download is too large.");
        output.Write(buffer, 0, bytes);
        // Progress is held at 99 until the end. For example, with length 1000, total 500 gives 50,
        // and total 1000 gives 99 until the final report of 100.
        int next = length > 0 ? (int)Math.Min(99L, total * 100L / length) : -1;
        if (next != percent) { percent = next; if (report != null) report(next, message); }
      }
      token.ThrowIfCancellationRequested();
      // A known length must match exactly: 900 bytes received out of 1000 declared throws.
      if (length >= 0 && length != total) throw new InvalidDataException("Microsoft download was incomplete.");
      if (report != null) report(100, message);
    }
    /// <summary>
    /// Calls CertGetNameString twice: first with no buffer to get the needed length including the
    /// terminator, then to fill the buffer. An empty string is returned if the length is under 2 or
    /// over 4096, or if the two calls disagree.
    /// </summary>
    static string PublisherOrganization(X509Certificate2 certificate) {
      // The attribute string is placed in unmanaged ANSI memory for the call and freed in finally.
      var oid = Marshal.StringToHGlobalAnsi("2.5.4.10");
      const uint AttributeType = 3;
      try {
        var length = CertGetNameString(certificate.Handle, AttributeType, 0, oid, null, 0);
        if (length < 2 || length > 4096) return "";
        var value = new StringBuilder((int)length);
        return CertGetNameString(certificate.Handle, AttributeType, 0, oid, value, length) == length ? value.ToString() : "";
      } finally { Marshal.FreeHGlobal(oid); }
    }
    /// <summary>
    /// Returns false only when the first argument is not the flag. In every other case it returns
    /// true with ExitCode 1, unless there are exactly three arguments and verification passes,
    /// which gives 0. Exceptions are swallowed, so failure shows up only as the exit code. "-"
    /// stands for no checksum.
    /// </summary>
    internal static bool TryHandleVerification(string[] args) { if (args.Length == 0 || args[0] != "--verify-microsoft-installer") return false; Environment.ExitCode = 1; try { if (args.Length != 3) return true; VerifyMicrosoftInstallerCore(args[1], args[2] == "-" ? null : args[2]); Environment.ExitCode = 0; } catch {} return true; }
    internal static void VerifyMicrosoftInstaller(string path) { VerifyMicrosoftInstaller(path, null, CancellationToken.None, null); }
    internal static void VerifyMicrosoftInstaller(string path, string expected, CancellationToken token, Action<int> elapsed) {
      // The hash is checked before it goes onto the command line. A value of only hex digits
      // cannot break the argument quoting.
      if (expected != null && !Regex.IsMatch(expected, "^[a-fA-F0-9]{128}$")) throw new InvalidDataException("Invalid Microsoft installer checksum.");
      var start = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "--verify-microsoft-installer \"" + Path.GetFullPath(path) + "\" " + (expected ?? "-")) { UseShellExecute = false, CreateNoWindow = true };
      // The child process gets 30000 ms.
      var code = RunVerification(start, token, 30000, elapsed);
      if (code != 0) throw new InvalidDataException("Windows could not verify this Microsoft installer. Retry the download, or install pending Windows updates and try again. No unverified installer was opened.");
    }
    /// <summary>
    /// Waits in slices of at most 100 ms so it can notice cancellation, report each new whole
    /// second and stop at the timeout. For example, at 29950 ms of a 30000 ms limit it waits 50 ms,
    /// and Math.Max keeps the wait at least 1 ms.
    /// </summary>
    internal static int RunVerification(ProcessStartInfo start, CancellationToken token, int timeoutMs, Action<int> elapsed) {
      token.ThrowIfCancellationRequested();
      using (var process = Process.Start(start)) {
        if (process == null) throw new IOException("The installer verification process could not start.");
        var watch = Stopwatch.StartNew();
        var lastSeconds = -1;
        try {
          do {
            token.ThrowIfCancellationRequested();
            var seconds = (int)(watch.ElapsedMilliseconds / 1000);
            if (seconds != lastSeconds) {
              lastSeconds = seconds;
              if (elapsed != null) elapsed(seconds);
            }
            if (watch.ElapsedMilliseconds >= timeoutMs) throw new TimeoutException("Microsoft installer verification timed out after " + (timeoutMs / 1000) + " seconds. Close any older ONIX setup window and retry. No installer was opened.");
          } while (!process.WaitForExit(Math.Min(100, Math.Max(1, timeoutMs - (int)watch.ElapsedMilliseconds))));
          return process.ExitCode;
        }
        finally {
          // After cancellation or a timeout the child is still running. It is killed and given up
          // to 2 seconds to exit, and errors from this are ignored.
          if (!process.HasExited) {
            try { process.Kill(); process.WaitForExit(2000); }
            catch {}
          }
        }
      }
    }
    static void VerifyMicrosoftInstallerCore(string path, string expected) {
      // BitConverter gives uppercase hex pairs separated by dashes. With the dashes removed, the
      // hash is compared to expected without regard to case.
      if (expected != null) using (var input = File.OpenRead(path)) using (var sha = SHA512.Create()) { if (!string.Equals(BitConverter.ToString(sha.ComputeHash(input)).Replace("-", ""), expected, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Microsoft runtime installer checksum failed."); }
      var trust = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
      // TrustData refers to the file structure by pointer, so the structure is marshalled into
      // unmanaged memory. DestroyStructure then frees the path string marshalled with it.
      var file = new TrustFile { size = (uint)Marshal.SizeOf(typeof(TrustFile)), path = path }; var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustFile)));
      try {
        Marshal.StructureToPtr(file, pointer, false);
        var data = new TrustData { size = (uint)Marshal.SizeOf(typeof(TrustData)), ui = 2, choice = 1, file = pointer, flags = 4096 };
        int result = WinVerifyTrust(new IntPtr(-1), ref trust, ref data);
        // If the first call fails, it is retried with flags cleared before the signature is
        // rejected.
        if (result != 0) { data.flags = 0; result = WinVerifyTrust(new IntPtr(-1), ref trust, ref data); }
        if (result != 0) throw new InvalidDataException("The Microsoft installer signature is not trusted.");
        // The organization must equal "Microsoft Corporation" exactly. The empty string that
        // PublisherOrganization returns on failure also fails this check.
        using (var publisher = new X509Certificate2(X509Certificate.CreateFromSignedFile(path)))
          if (PublisherOrganization(publisher) != "Microsoft Corporation") throw new InvalidDataException("The installer publisher is not Microsoft Corporation.");
      } finally { Marshal.DestroyStructure(pointer, typeof(TrustFile)); Marshal.FreeHGlobal(pointer); }
    }
  }
}
