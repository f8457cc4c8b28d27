using System;
using System.Threading.Tasks;

namespace Valrotra.XamSupport.Interfaces
{
    /// <summary>
    /// The signed-in session: its token, user and expiration, sign in and out.
    /// </summary>
    public interface IAuthService
    {
        event EventHandler OnAuthTokenChanged;

        event EventHandler OnAuthError;

        string AuthToken { get; }

        bool UsuarioInicioSesion { get; }

        DateTime Expiration { get; }

        string UserName { get; }

        Task<string> CerrarSesion();

        Task<string> IniciarSesion(string Usuario, string Password);

        /// <summary>
        /// Raises OnAuthError; called when the server refuses the token.
        /// </summary>
        void RaiseAuthError();

        bool UsuarioEsValido(string Usuario);
    }
}
