/*
 * Keeps a bearer-token session against the API's account endpoints. IniciarSesion posts the
 * credentials and, on success, stores the token, the user name and an expiry computed from the
 * returned lifetime; CerrarSesion posts a logout with the token and then clears all three. Every
 * real change of AuthToken raises OnAuthTokenChanged, and RaiseAuthError lets other code broadcast
 * an authentication failure to subscribers. The constructor can restore an earlier session from
 * its token, user name and expiry.
 */
using Valrotra.XamSupport.Interfaces;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valrotra.XamSupport.Rest;
using Newtonsoft.Json.Serialization;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Model;

namespace FileSearch.App.BL
{
    internal class AuthService : IAuthService
    {
        public event EventHandler OnAuthTokenChanged;
		public event EventHandler OnAuthError;

		/// <summary>
		/// JsonProperty maps the server's field names onto these properties; only the token, its
		/// lifetime in seconds and the user name are read.
		/// </summary>
		private class LoginResponse
        {
            [JsonProperty("access_token")]
            public string token { get; set; }
            [JsonProperty("expires_in")]
            public int expiration_seconds { get; set; }
            [JsonProperty("userName")]
            public string userName { get; set; }
        }

        private string _AuthToken;
        public string AuthToken
        {
            get { return _AuthToken; }
            private set
            {
                // Assigning the value already held raises no event, so each real change, including
                // clearing to "", fires OnAuthTokenChanged exactly once.
                if (_AuthToken == value)
                    return;
                _AuthToken = value;
                RaiseTokenChanged();
            }
        }

        /// <summary>
        /// Expiration is set from UtcNow, so the comparison is in UTC; a token expiring at 10:00
        /// counts as logged in at 09:59 and not at 10:00, and a token with no expiry
        /// (DateTime.MinValue) never counts.
        /// </summary>
        public bool UsuarioInicioSesion => (!string.IsNullOrWhiteSpace(AuthToken) && Expiration > DateTime.UtcNow);

		private DateTime _Expiration;
        public DateTime Expiration
        {
            get { return _Expiration; }
            private set { _Expiration = value; }
        }

        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            private set { _UserName = value; }
        }

        private string BaseUri;

        public AuthService(IAppConfig appConfig, string authToken = null, string userName = null, DateTime? expirationDate = null)
        {
            BaseUri = appConfig.ApiBaseUrl;
            UserName = userName;
            // This goes through the setter, but no handler can be attached yet inside the
            // constructor, so restoring a token raises no event; without expirationDate the
            // restored session reads as logged out.
            AuthToken = authToken;
            if(expirationDate.HasValue)
                Expiration = expirationDate.Value;
        }

		public async Task<string> CerrarSesion()
		{
            // Returns without any network call when there is no valid session.
            if (!UsuarioInicioSesion)
                return "No hay sesión iniciada";
            using (var client = new HttpClient() { BaseAddress = new Uri(BaseUri) })
            using (var request = new HttpRequestMessage())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AuthToken);
				var content = new StringContent("");
                var response = await client.PostAsync("api/account/Logout", content);

                if (response.IsSuccessStatusCode)
                {
                    // Expiration and UserName are reset before AuthToken so that handlers of
                    // OnAuthTokenChanged already see all three cleared.
                    Expiration = DateTime.MinValue;
                    UserName = "";
                    AuthToken = "";
                    return "OK";
                }
                else
                {
					// A failed logout still clears the local session, so the caller ends logged
					// out either way; the result is the server's Message, or null if none can be
					// read.
					Expiration = DateTime.MinValue;
					UserName = "";
					AuthToken = "";
                    var strResponse = await response.Content.ReadAsStringAsync();
                    var defaultAnonymousSchema = 
                        new { Message = "" };
                    // The error handler marks each deserialization error as handled, so a body
                    // that is not JSON does not throw and the result may be null, hence the ?.
                    // below.
                    var errorResponse = 
                        JsonConvert.DeserializeAnonymousType(strResponse, defaultAnonymousSchema, 
                        new JsonSerializerSettings { Error = (sender, e) => {e.ErrorContext.Handled = true;} });
                    return errorResponse?.Message;
				}
			}
		}

        public async Task<string> IniciarSesion(string Usuario, string Password)
        {
            using (var client = new System.Net.Http.HttpClient() { BaseAddress = new Uri(BaseUri)})
            using (var request = new HttpRequestMessage())
            {
				// The login text is sent as both UserName and Email, and the password as both
				// Password and ConfirmPassword.
				var ContentObj = new RegistroModel() {UserName = Usuario, Email = Usuario, Password = Password, ConfirmPassword = Password};
				var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(ContentObj), Encoding.UTF8, "application/json");
				var response = await client.PostAsync("api/account/Login", content);

                var strResponse = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(strResponse,
                        new JsonSerializerSettings { Error = (sender, e) => { e.ErrorContext.Handled = true; } });
                    if (!string.IsNullOrWhiteSpace(loginResponse?.token))
                    {
                        // Example: an expires_in of 3600 received at 12:00 UTC gives an Expiration
                        // of 13:00 UTC; it is set before AuthToken so change handlers see the new
                        // expiry and user name.
                        Expiration = DateTime.UtcNow.AddSeconds(loginResponse.expiration_seconds);
                        UserName = loginResponse.userName;
                        AuthToken = loginResponse.token;
                        return "OK";
                    }
                    // A successful status without a usable token still leaves the session cleared.
                    Expiration = DateTime.MinValue;
					UserName = "";
					AuthToken = "";
                    return "Error desconocido al iniciar sesión";
                }
                Expiration = DateTime.MinValue;
				UserName = "";
				AuthToken = "";
                //Usuario o Password inválidos: {"error_description":"A user with the specified user name does not exist."}
                var defaultAnonymousSchema =
                    new { Message = "" };
                var errorResponse =
                    JsonConvert.DeserializeAnonymousType(strResponse, defaultAnonymousSchema,
                    new JsonSerializerSettings { Error = (sender, e) => { e.ErrorContext.Handled = true; } });
                // For 401 the raw body is returned as is, like the sample above; other failures
                // give the body's Message or else the HTTP reason phrase.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    return strResponse;
                return errorResponse?.Message ?? response.ReasonPhrase;
			}
        }

        private void RaiseTokenChanged()
        {
            OnAuthTokenChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseAuthError()
        {
			OnAuthError?.Invoke(this, EventArgs.Empty);
        }

        public bool UsuarioEsValido(string Usuario)
        {
             // The match ignores case and is capped at 250 ms; exceeding the cap throws
             // RegexMatchTimeoutException instead of returning false.
             return Regex.IsMatch(Usuario, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }

	    /// <summary>
	    /// Conditional groups choose a branch by the next character: a leading quote selects a
	    /// quoted local part, and a [ after the @ selects a bracketed dotted-number host; otherwise
	    /// dot-separated labels are expected.
	    /// </summary>
	    private const string emailRegex =
		    @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
			    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
	}
}
