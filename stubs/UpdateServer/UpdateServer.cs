/*
 * Stand-in for the ONIX update server, which can't be had here; not the real server. Given a
 * folder, a version and the program to start in it, it packs the folder into a zip, writes
 * manifest.txt in the launcher's format and signs it (RSA, SHA-256, PKCS#1) with a key of its own,
 * kept in OUTPUT/server-key.xml so restarts sign alike. The public key goes to
 * OUTPUT/public-key.xml, for the launcher's ONIX_UPDATE_KEY setting. Then it serves the manifest,
 * its signature and the package at http://127.0.0.1:PORT/ until stopped.
 *
 *   mono UpdateServer.exe FOLDER VERSION PROGRAM [PORT=40500] [OUTPUT=update-server]
 */
using System; using System.IO; using System.IO.Compression; using System.Linq; using System.Net; using System.Security.Cryptography; using System.Text;
static class UpdateServer {
 static int Main(string[] args){if(args.Length<3){Console.Error.WriteLine("usage: UpdateServer FOLDER VERSION PROGRAM [PORT] [OUTPUT]");return 2;}
  string port=args.Length>3?args[3]:"40500",output=Path.GetFullPath(args.Length>4?args[4]:"update-server"),package="onix-"+args[1]+".zip",zip=Path.Combine(output,package),key=Path.Combine(output,"server-key.xml");Directory.CreateDirectory(output);
  if(File.Exists(zip))File.Delete(zip);ZipFile.CreateFromDirectory(args[0],zip);string hash;using(var sha=SHA256.Create())using(var s=File.OpenRead(zip))hash=BitConverter.ToString(sha.ComputeHash(s)).Replace("-","").ToLowerInvariant();
  byte[] manifest=Encoding.UTF8.GetBytes("version="+args[1]+"\npackage="+package+"\nsize="+new FileInfo(zip).Length+"\nsha256="+hash+"\nprogram="+args[2]+"\n");File.WriteAllBytes(Path.Combine(output,"manifest.txt"),manifest);
  using(var rsa=new RSACryptoServiceProvider(2048)){if(File.Exists(key))rsa.FromXmlString(File.ReadAllText(key));else File.WriteAllText(key,rsa.ToXmlString(true));File.WriteAllBytes(Path.Combine(output,"manifest.sig"),rsa.SignData(manifest,CryptoConfig.MapNameToOID("SHA256")));File.WriteAllText(Path.Combine(output,"public-key.xml"),rsa.ToXmlString(false));}
  // Only these three files are served; the private key stays out of reach.
  // Mono's HttpListener often drops a kept-alive connection, so each response closes its own.
  string[] served={"manifest.txt","manifest.sig",package};var listener=new HttpListener();listener.Prefixes.Add("http://127.0.0.1:"+port+"/");listener.Start();Console.WriteLine("Public key: "+Path.Combine(output,"public-key.xml"));Console.WriteLine("Serving version "+args[1]+" at http://127.0.0.1:"+port+"/");
  while(true){var context=listener.GetContext();string name=context.Request.Url.AbsolutePath.TrimStart('/');Console.WriteLine(context.Request.HttpMethod+" /"+name);using(var response=context.Response){response.KeepAlive=false;if(!served.Contains(name)){response.StatusCode=404;continue;}byte[] body=File.ReadAllBytes(Path.Combine(output,name));response.ContentLength64=body.Length;response.OutputStream.Write(body,0,body.Length);}}}
}
