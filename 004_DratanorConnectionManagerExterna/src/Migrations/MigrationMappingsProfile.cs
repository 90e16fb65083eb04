using AutoMapper;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecureStrings;

namespace Mappings
{
	/// <summary>
	/// Auto mapper profile for external secrets
	/// </summary>
	internal sealed class ExternalSecretProfile : Profile
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalSecretProfile"/> class.
		/// </summary>
		public ExternalSecretProfile()
		{
			// The whole conversion is custom, and its result may be null.
			CreateMap<ExternalSecret, Credentials>()
				.ConvertUsing((src, destination) => DeserializeCredential(src));
		}
		
		/// <summary>
		/// Perform the conversion
		/// </summary>
		/// <param name="externalSecret"></param>
		/// <returns></returns>
		private Credentials DeserializeCredential(ExternalSecret externalSecret)
		{
			Credentials res = null;
			var setting = GetValueFromExternalSecret(externalSecret, StringResources.ReadString(2490));
			// A missing setting, or one that is not a string, takes this branch too; this is the
			// only branch where an absent user gives null credentials.
			if (setting == StringResources.ReadString(1913)
			    || setting == null
			    || setting == StringResources.ReadString(2513))
			{
				var user = GetValueFromExternalSecret(externalSecret, StringResources.ReadString(96));
				var useLogonCred = !string.IsNullOrEmpty(user);
				if (useLogonCred)
				{
					res = CreateEmbedded(externalSecret, user);
				}

				// The default note is recorded whether or not credentials were built, so callers
				// can report which default applied.
				externalSecret.DefaultValues
					.Add(string.Format(StringResources.ReadString(2612),
						useLogonCred
							? StringResources.ReadString(2674)
							: StringResources.ReadString(2665)));
			}
			else if (setting == "2"
			         || setting == StringResources.ReadString(2530)
			         || setting == StringResources.ReadString(2541))
			{
				// Unlike the first branch, embedded credentials are built even when the user is
				// null or empty.
				res = CreateEmbedded(externalSecret,
					GetValueFromExternalSecret(externalSecret, StringResources.ReadString(96)));
			}
			else if (setting == "1"
			         || setting == StringResources.ReadString(2566)
			         || setting == StringResources.ReadString(2585))
			{
				res = new InheritedCredentials();
			}
			else
			{
				// An unrecognised setting is recorded and the method returns null.
				externalSecret.WrongValues.Add(
					string.Format(StringResources.ReadString(2691), setting));
			}

			return res;
		}

		/// <summary>
		/// Helper method that creates embedded credentials using the stored password and provided user
		/// </summary>
		/// <param name="externalSecret"></param>
		/// <param name="user"></param>
		/// <returns></returns>
		private EmbededCredentials CreateEmbedded(ExternalSecret externalSecret, string user)
		{
			var domain = GetValueFromExternalSecret(externalSecret, StringResources.ReadString(2742));
			EmbededCredentials cred = new EmbededCredentials()
			{
				UserName = !string.IsNullOrEmpty(domain) ? domain + StringResources.ReadString(2759) + user : user,
				Password = GetValueFromExternalSecret(externalSecret, StringResources.ReadString(126))
					?.ToSecStr()
			};

			return cred;
		}

		/// <summary>
		/// Helper method that obtains value from ExternalSecret
		/// </summary>
		/// <param name="secret"></param>
		/// <param name="propName"></param>
		/// <returns></returns>
		private string GetValueFromExternalSecret(ExternalSecret secret, string propName)
		{
			string res = null;
			if (secret.PropertyValues.TryGetValue(propName, out var stringValue))
			{
				// Non-string values count as absent, so callers see null exactly as for a missing
				// key.
				if (stringValue is string stringPropertyValue)
				{
					res = stringPropertyValue;
				}
			}

			return res;
		}
	}
}
