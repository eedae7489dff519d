// Stand-in for the service proxy client's credentials (Relativity.Services.ServiceProxy): each
// kind gives the value of the Authorization header that the calls carry.
using System;
using System.Text;

namespace Relativity.Services.ServiceProxy
{
	public abstract class Credentials
	{
		/// <summary>Scheme and parameter of the Authorization header, e.g. "Bearer abc".</summary>
		public abstract string GetAuthenticationHeaderValue();
	}

	public class UsernamePasswordCredentials : Credentials
	{
		private readonly string _username;
		private readonly string _password;

		public UsernamePasswordCredentials(string username, string password)
		{
			_username = username;
			_password = password;
		}

		public override string GetAuthenticationHeaderValue()
		{
			return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password));
		}
	}

	public class BearerTokenCredentials : Credentials
	{
		private readonly string _token;

		public BearerTokenCredentials(string token)
		{
			_token = token;
		}

		public override string GetAuthenticationHeaderValue()
		{
			return "Bearer " + _token;
		}
	}
}
