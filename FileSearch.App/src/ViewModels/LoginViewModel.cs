/*
 * Backs the sign-in screen, where username and password are bound. The login command checks both
 * fields and calls the auth service. On success it makes the tabbed root page the navigation root;
 * otherwise it shows the message the service returned. A second command opens the configured
 * forgot-password URL.
 */
using System;
using Acr.UserDialogs;
using MvvmHelpers;
using Xamarin.Forms;
using Valrotra.XamSupport;
using FileSearch.App.Helpers;
using Valrotra.XamSupport.Interfaces;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;

namespace FileSearch.App.ViewModels
{
    class LoginViewModel : BaseMelritorViewModel
    {
        INavigator _Navigator;
        IAuthService _AuthService;
        IUserDialogs _DialogService;
        IUrlOpener _UrlOpener;
        IAppConfig _AppConfig;

        public LoginViewModel(IBackgroundProvider BackgroundSvc, INavigator Navigator, IAuthService AuthService, IUserDialogs DialogService, IUrlOpener UrlOpener, IAppConfig AppConfig) :
            base(BackgroundSvc)
        {
            _Navigator = Navigator;
            _AuthService = AuthService;
            _DialogService = DialogService;
            _UrlOpener = UrlOpener;
            _AppConfig = AppConfig;

    		// Both commands are built without a can-execute delegate. The checks run inside
    		// ExecuteLoginCommand instead.
    		LoginCommand = new Command(async () => await ExecuteLoginCommand());
    	    ForgotPasswordCommand = new Command(ExecuteForgotPasswordCommand);
        }

        string _Usuario; 
        public string Usuario
        {
            get { return _Usuario;} 
            set { 
                // Surrounding whitespace is trimmed before storing, so " user " is saved as
                // "user"; null stays null.
                if(value != null) value = value.Trim();
                // Each change raises CanExecuteChanged on LoginCommand, as changes to Password and
                // EstaIniciandoSesion also do.
                SetProperty(ref _Usuario, value, nameof(Usuario), () => {
                    LoginCommand.ChangeCanExecute();
                }); 
            }
        }

        string _Password;
        public string Password
        {
            get { return _Password; }
            set { SetProperty(ref _Password, value, nameof(Password), () => {
                    LoginCommand.ChangeCanExecute();
                });
            }
        }   

        string _TextoError;
        public string TextoError
        {
            get { return _TextoError; }
            set { SetProperty(ref _TextoError, value, nameof(TextoError)); }
        }

        Command _LoginCommand;
        public Command LoginCommand
        {
            get { return _LoginCommand; }
            set { SetProperty(ref _LoginCommand, value, nameof(LoginCommand)); }
        }

        Command _ForgotPasswordCommand;
        public Command ForgotPasswordCommand
        {
            get { return _ForgotPasswordCommand; }
            set { SetProperty(ref _ForgotPasswordCommand, value, nameof(ForgotPasswordCommand)); }
        }

        bool _EstaIniciandoSesion;
        public bool EstaIniciandoSesion
        {
            get { return _EstaIniciandoSesion; }
            set { SetProperty(ref _EstaIniciandoSesion, value, nameof(EstaIniciandoSesion), () => {
                    LoginCommand.ChangeCanExecute();
                });
            }
        }

        /// <summary>
        /// Requires both fields to be non-blank and the username to be accepted by the auth
        /// service's UsuarioEsValido.
        /// </summary>
        bool CanExecuteLoginCommand()
        {
            return !string.IsNullOrWhiteSpace(Usuario) && !string.IsNullOrWhiteSpace(Password) && _AuthService.UsuarioEsValido(Usuario);
        }

        async Task ExecuteLoginCommand()
        {
            // Ignores a tap while a sign-in is already running.
            if(EstaIniciandoSesion)
                return;

            if(!CanExecuteLoginCommand())
            {
                _DialogService.Alert("Ingrese su Email y Contraseña para continuar");
                return;
            }

			try {
				EstaIniciandoSesion = true;
				_DialogService.ShowLoading ("Iniciando Sesión");
				// The returned string becomes the error text when the service does not report a
				// signed-in user.
				var resp = await _AuthService.IniciarSesion (Usuario, Password);
				_DialogService.HideLoading ();

				if (_AuthService.UsuarioInicioSesion) {
					// The tabbed root is inserted beneath the login page and the stack is popped
					// to root. This removes the login page and makes the tabs the root.
					_Navigator.InsertPageBefore<RootTabbedViewModel, LoginViewModel> ();
					await _Navigator.PopToRootAsync ();
				} else {
					TextoError = resp;
                    await _DialogService.AlertAsync(resp);
				}
			} catch (Exception) {
				// The loading dialog is hidden here too, because a throw skips the hide after the
				// call.
				_DialogService.HideLoading ();
				await _DialogService.AlertAsync ("Hubo un error al iniciar sesión");
			}

			// Reached after both success and handled failure, so a new sign-in attempt is allowed
			// again.
			EstaIniciandoSesion = false;
        }

        void ExecuteForgotPasswordCommand()
        {
            // Opens the address taken from app configuration, not one held in this class.
            _UrlOpener.OpenUrl(_AppConfig.ForgotPasswordUrl);
        }
    }
}
