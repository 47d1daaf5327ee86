/*
 * Keeps the studio in the app folder beside the launcher up to date, then opens it. The update
 * server holds manifest.txt (key=value lines: version, package, size, sha256, program) and
 * manifest.sig, its RSA SHA-256 PKCS#1 signature. A newer version's package, a zip, is downloaded,
 * checked against the manifest and unpacked in place of the old app folder, with the manifest saved
 * inside it as the installed version. Attach runs this for UpdateForm on a worker thread.
 */
using System; using System.Collections.Generic; using System.Diagnostics; using System.IO; using System.IO.Compression; using System.Linq; using System.Net; using System.Security.Cryptography; using System.Text; using System.Threading; using System.Threading.Tasks;
namespace JalbeTro {
  internal static class Updater {
    /// <summary>
    /// The settings ONIX_UPDATE_URL (base address, ending in a slash) and ONIX_UPDATE_KEY (the
    /// public key's XML) replace the UpdateConfig values when they are set.
    /// </summary>
    internal static string BaseUrl { get { return Environment.GetEnvironmentVariable("ONIX_UPDATE_URL") ?? UpdateConfig.BaseUrl; } }
    internal static string PublicKey { get { return Environment.GetEnvironmentVariable("ONIX_UPDATE_KEY") ?? UpdateConfig.PublicKey; } }
    /// <summary>
    /// The work starts when the window is shown and again on Try again; closing the window cancels
    /// it. On success the studio is started from the app folder and the window closes.
    /// </summary>
    internal static void Attach(UpdateForm form, string folder) {
      var cancel = new CancellationTokenSource();
      Action<Action> onForm = action => { if (form.IsHandleCreated && !form.IsDisposed) form.BeginInvoke(action); };
      Action begin = () => { form.BeginWork(); var token = cancel.Token; Task.Run(() => {
        try {
          Action<int, string> report = (value, message) => onForm(() => form.Report(value, message));
          var program = Update(folder, report, (version, size) => onForm(() => { form.TargetVersion = version; form.PackageBytes = size; }), bytes => onForm(() => form.DownloadedBytes = bytes), token);
          Prerequisites.Ensure(report, token);
          token.ThrowIfCancellationRequested();
          Process.Start(new ProcessStartInfo(program) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(program) }).Dispose();
          onForm(form.Close);
        } catch (Exception ex) { onForm(() => form.ShowError(ex.Message)); } }); };
      form.Shown += (_, __) => begin(); form.RetryButton.Click += (_, __) => begin(); form.FormClosed += (_, __) => cancel.Cancel();
    }
    static Dictionary<string, string> Read(byte[] text) { return Encoding.UTF8.GetString(text).Split('\n').Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim()); }
    /// <summary>
    /// Returns the full path of the program to start. A manifest whose version is not newer than the
    /// one saved in app leaves app as it is and downloads nothing.
    /// </summary>
    internal static string Update(string folder, Action<int, string> report, Action<string, long> found, Action<long> downloaded, CancellationToken token) {
      report(-1, "Checking for updates.");
      var root = new Uri(BaseUrl); var app = Path.Combine(folder, "app"); var saved = Path.Combine(app, "manifest.txt");
      byte[] text = Fetch(new Uri(root, "manifest.txt"), null, token), signature = Fetch(new Uri(root, "manifest.sig"), null, token);
      using (var rsa = RSA.Create()) { rsa.FromXmlString(PublicKey); if (!rsa.VerifyData(text, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) throw new InvalidDataException("The update information is not signed by ONIX."); }
      var manifest = Read(text); var current = File.Exists(saved) ? Read(File.ReadAllBytes(saved)) : null;
      if (current != null && new Version(manifest["version"]) <= new Version(current["version"])) return Path.Combine(app, current["program"]);
      long size = long.Parse(manifest["size"]); found(manifest["version"], size);
      // The package is unpacked beside app and swapped in whole, so a failure leaves the old app.
      var fresh = Path.Combine(folder, "app." + Guid.NewGuid().ToString("N")); var zip = fresh + ".zip"; var old = fresh + ".old";
      try {
        using (var output = File.Create(zip)) using (var sha = SHA256.Create()) {
          Fetch(new Uri(root, manifest["package"]), (buffer, count, total) => { if (total > size) throw new InvalidDataException("The downloaded update is damaged. Try again."); output.Write(buffer, 0, count); sha.TransformBlock(buffer, 0, count, null, 0); downloaded(total); report((int)(total * 90 / Math.Max(1, size)), "Downloading ONIX " + manifest["version"] + "."); }, token);
          sha.TransformFinalBlock(new byte[0], 0, 0);
          if (output.Length != size || !string.Equals(BitConverter.ToString(sha.Hash).Replace("-", ""), manifest["sha256"], StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("The downloaded update is damaged. Try again.");
        }
        report(94, "Preparing update files.");
        ZipFile.ExtractToDirectory(zip, fresh); File.WriteAllBytes(Path.Combine(fresh, "manifest.txt"), text); token.ThrowIfCancellationRequested();
        if (Directory.Exists(app)) Directory.Move(app, old);
        try { Directory.Move(fresh, app); } catch { if (Directory.Exists(old)) Directory.Move(old, app); throw; }
        if (Directory.Exists(old)) Directory.Delete(old, true);
      } finally { if (File.Exists(zip)) File.Delete(zip); if (Directory.Exists(fresh)) Directory.Delete(fresh, true); }
      return Path.Combine(app, manifest["program"]);
    }
    /// <summary>
    /// With no chunk handler the whole body is returned; otherwise each chunk goes to it with the
    /// running total. Cancellation aborts a blocked request, as in Prerequisites.
    /// </summary>
    static byte[] Fetch(Uri url, Action<byte[], int, long> chunk, CancellationToken token) {
      token.ThrowIfCancellationRequested();
      var request = (HttpWebRequest)WebRequest.Create(url); request.Timeout = request.ReadWriteTimeout = 30000;
      using (token.Register(request.Abort)) using (var response = request.GetResponse()) using (var input = response.GetResponseStream()) using (var body = new MemoryStream()) {
        var buffer = new byte[65536]; int count; long total = 0;
        while ((count = input.Read(buffer, 0, buffer.Length)) > 0) { token.ThrowIfCancellationRequested(); total += count; if (chunk == null) body.Write(buffer, 0, count); else chunk(buffer, count, total); }
        return body.ToArray();
      }
    }
  }
}
