// Stand-in for the mail server that the error report goes to, which can't be had here.
// Usage: Mail PORT DATAFOLDER, run with OPENSSL_CONF=openssl.cnf beside this file. On
// 127.0.0.1:PORT it speaks SMTP with STARTTLS, with a self-signed certificate for localhost that it
// makes at start and writes to DATAFOLDER/localhost.pem; it accepts any AUTH and writes each
// message to DATAFOLDER as a .eml file.
using System.Buffers;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

var port = int.Parse(args[0]);
var data = Path.GetFullPath(args[1]);
Directory.CreateDirectory(data);

using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
request.CertificateExtensions.Add(names.Build());
using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
File.WriteAllText(Path.Combine(data, "localhost.pem"), certificate.ExportCertificatePem());

var options = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, port))
        .IsSecure(false)
        .AuthenticationRequired()
        .Certificate(certificate)
        .SupportedSslProtocols(SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12))
    .Build();

var services = new SmtpServer.ComponentModel.ServiceProvider();
services.Add(new FolderMessageStore(data));
services.Add(new AnyUserAuthenticator());
Console.WriteLine("listening on " + port);
await new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);

class FolderMessageStore(string folder) : MessageStore
{
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
        ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid() + ".eml");
        await File.WriteAllBytesAsync(file, buffer.ToArray(), cancellationToken);
        return SmtpResponse.Ok;
    }
}

class AnyUserAuthenticator : IUserAuthenticator
{
    public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken token)
        => Task.FromResult(true);
}
