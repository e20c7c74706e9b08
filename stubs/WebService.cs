// Stand-in for the online service the client talks to (accounts, storage, publication, mails,
// bug reports). It is not the real service: it keeps everything as plain files under one folder,
// the server root, so that several clients on this machine can share it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Telmeria.WS
{
	public enum WebserviceStatus
	{
		InternalError,
		UserAlreadyExists,
		InvalidArgument,
		InvalidCredentials,
		NotFound,
		AlreadyExists,
		AccountNotActivated,
		QuotaExceeded
	}

	public class WebServiceException : Exception
	{
		public WebserviceStatus Status { get; private set; }

		public WebServiceException(WebserviceStatus status, string message)
			: base(message)
		{
			Status = status;
		}
	}

	public class Agreement
	{
		public string Text { get; set; }
	}

	public interface IAccountHandler
	{
		void CreateAccount(string mail, string firstName, string lastName, string password, RegionInfo country, CultureInfo culture);
		void RecoverPasswordFromEmail(string mail);
		string GetSlideshowUrl(CultureInfo culture);
		IEnumerable<Agreement> GetSysatiaAgreements(RegionInfo country);
	}

	/// <summary>
	/// The service's entry points: the account handler, login, greetings and bug reports.
	/// </summary>
	public class WebService : IAccountHandler
	{
		public const long DEFAULT_QUOTA = 5L * 1024 * 1024 * 1024;

		public string Root { get; private set; }

		public WebService(string root)
		{
			Root = root;
			Directory.CreateDirectory(root);
		}

		internal static string DataFolder
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(WebService).Assembly.Location), "WSData"); }
		}

		internal string AccountFolder(string mail)
		{
			using (var sha = SHA1.Create()) {
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(mail.Trim().ToLowerInvariant()));
				return Path.Combine(Root, "accounts", BitConverter.ToString(hash).Replace("-", ""));
			}
		}

		internal static Dictionary<string, string> ReadProperties(string file)
		{
			var result = new Dictionary<string, string>();
			if (!File.Exists(file))
				return result;
			foreach (var line in File.ReadAllLines(file)) {
				int i = line.IndexOf('=');
				if (i > 0)
					result[line.Substring(0, i)] = Uri.UnescapeDataString(line.Substring(i + 1));
			}
			return result;
		}

		internal static void WriteProperties(string file, IDictionary<string, string> properties)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllLines(file, properties.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
		}

		static string Hash(string password, string salt)
		{
			using (var kdf = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000))
				return Convert.ToBase64String(kdf.GetBytes(32));
		}

		internal void SendMail(string to, string subject, string body)
		{
			var outbox = Path.Combine(Root, "outbox");
			Directory.CreateDirectory(outbox);
			var file = Path.Combine(outbox, DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
			File.WriteAllText(file, "To: " + to + "\nSubject: " + subject + "\n\n" + body + "\n");
		}

		public void CreateAccount(string mail, string firstName, string lastName, string password, RegionInfo country, CultureInfo culture)
		{
			if (string.IsNullOrWhiteSpace(mail) || !mail.Contains("@") || string.IsNullOrEmpty(password))
				throw new WebServiceException(WebserviceStatus.InvalidArgument, "A mail address and a password are required.");
			var folder = AccountFolder(mail);
			if (File.Exists(Path.Combine(folder, "account.txt")))
				throw new WebServiceException(WebserviceStatus.UserAlreadyExists, "An account already exists for " + mail);
			var salt = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
			WriteProperties(Path.Combine(folder, "account.txt"), new Dictionary<string, string> {
				{ "Email", mail.Trim() }, { "FirstName", firstName }, { "LastName", lastName },
				{ "Salt", salt }, { "PasswordHash", Hash(password, salt) },
				{ "Country", country == null ? "" : country.Name }, { "Culture", culture == null ? "" : culture.Name },
				{ "Activated", "False" }, { "Quota", DEFAULT_QUOTA.ToString() },
			});
			SendMail(mail, "Activation de votre compte sysaTia", "Bienvenue " + firstName + ", " + ActivationText(mail.Trim(), false, folder));
		}

		/// <summary>
		/// What an activation mail says: on this stand-in an account is activated by setting the
		/// Activated line of its file to True.
		/// </summary>
		internal static string ActivationText(string mail, bool activated, string folder)
		{
			return activated ? "votre compte " + mail + " est activé."
				: "votre compte " + mail + " attend son activation. Sur ce serveur de remplacement, activez-le en remplaçant la ligne"
					+ " Activated=False par Activated=True dans " + Path.Combine(folder, "account.txt") + ".";
		}

		/// <summary>
		/// Replaces the password by a new random one and mails it.
		/// </summary>
		public void RecoverPasswordFromEmail(string mail)
		{
			var file = Path.Combine(AccountFolder(mail ?? ""), "account.txt");
			if (!File.Exists(file))
				throw new WebServiceException(WebserviceStatus.NotFound, "No account for " + mail);
			var properties = ReadProperties(file);
			var password = Guid.NewGuid().ToString("N").Substring(0, 12);
			properties["PasswordHash"] = Hash(password, properties["Salt"]);
			WriteProperties(file, properties);
			SendMail(properties["Email"], "Votre nouveau mot de passe sysaTia", "Votre nouveau mot de passe : " + password);
		}

		public string GetSlideshowUrl(CultureInfo culture)
		{
			return new Uri(Path.Combine(DataFolder, "slideshow", "manifest.txt")).AbsoluteUri;
		}

		public IEnumerable<Agreement> GetSysatiaAgreements(RegionInfo country)
		{
			return File.ReadAllText(Path.Combine(DataFolder, "agreements.txt"))
				.Split(new[] { "\n----\n" }, StringSplitOptions.RemoveEmptyEntries)
				.Select(t => new Agreement { Text = t.Trim() });
		}

		public Session Login(string mail, string password)
		{
			var file = Path.Combine(AccountFolder(mail ?? ""), "account.txt");
			var properties = ReadProperties(file);
			if (!properties.ContainsKey("PasswordHash") || Hash(password ?? "", properties["Salt"]) != properties["PasswordHash"])
				throw new WebServiceException(WebserviceStatus.InvalidCredentials, "Invalid mail address or password.");
			return new Session(this, Path.GetDirectoryName(file), properties);
		}

		/// <summary>
		/// The message the service shows at login, if its operator wrote one in greeting.txt
		/// (Message=, Critical=True|False, UpdateLink= lines): message, critical, update link.
		/// </summary>
		public Tuple<string, bool, string> GetGreeting()
		{
			var greeting = ReadProperties(Path.Combine(Root, "greeting.txt"));
			string message, critical, link;
			if (!greeting.TryGetValue("Message", out message))
				return null;
			greeting.TryGetValue("UpdateLink", out link);
			return Tuple.Create(message, greeting.TryGetValue("Critical", out critical) && critical == "True", string.IsNullOrEmpty(link) ? null : link);
		}

		public string UpgradeUrl { get { return new Uri(Path.Combine(DataFolder, "upgrade.txt")).AbsoluteUri; } }

		public void SendBugReport(string organizationUuid, IEnumerable<string> lines)
		{
			var folder = Path.Combine(Root, "bugreports");
			Directory.CreateDirectory(folder);
			var file = Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + ".txt");
			File.WriteAllLines(file, new[] { "Organization: " + organizationUuid, "" }.Concat(lines));
		}
	}
}
