/*
 * Exposes a key-value settings store as typed properties for the client context, the selected
 * location, the user name and the saved auth session. Absence is stored as a sentinel default, -1
 * for ids and DateTime.MinValue ticks for dates, which the getters map back to null. EmpresaId and
 * LicenciaId exclude each other: setting one clears the other, and ContextoCliente builds the
 * single context the other services append to their URLs.
 */
using System;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Model;
using Plugin.Settings.Abstractions;

namespace FileSearch.App.Helpers
{
	public class Settings
	{
		private ISettings AppSettings;

		public Settings(ISettings AppSettings)
		{
			this.AppSettings = AppSettings;
		}

		#region Setting Constants

		private const string LicenciaIdKey = "licencia_id";
		/// <summary>
		/// The -1 sentinel means a stored id of -1 reads back as null.
		/// </summary>
		private readonly int LicenciaIdDefault = -1;

		private const string EmpresaIdKey = "empresa_externa_id";
		private readonly int EmpresaIdDefault = -1;

		private const string UltimaActualizacionOfflineKey = "ultima_actualizacion";
		/// <summary>
		/// The setters store this default for null, so the getter reads it back as null.
		/// </summary>
		private readonly long UltimaActualizacionDefault = DateTime.MinValue.Ticks;

		private const string CurrentUserNameKey = "usuario_id";
		/// <summary>
		/// The selection getters return this when nothing has been stored under their keys.
		/// </summary>
		public static readonly string PaisSeleccionadoDefault = "Seleccionar";

		public static readonly string EstadoSeleccionadoDefault = "Seleccionar";
		
		public static readonly string CiudadSeleccionadaDefault = "Seleccionar";
		
		private const string CurrentUserNameDefault = "";

		private const string AuthTokenKey = "AuthServiceToken";
		private const string AuthTokenDefault = "";

		private const string AuthServiceExpirationKey = "AuthServiceExpiration";
		private readonly long AuthServiceExpirationDefault = DateTime.MinValue.Ticks;

		private const string PaisSeleccionadoKey = "pais_seleccionado";

		private const string EstadoSeleccionadoKey = "estado_seleccionado";

		private const string CiudadSeleccionadaKey = "ciudad_seleccionada";
		#endregion

		public ClienteContextoModel ContextoCliente
		{
			get
			{
				// A new model is built on each read; empresa is checked first, so with EmpresaId 5
				// the result is (EMPRESA, 5), and with neither id set the result is null.
				if (EmpresaId.HasValue)
					return new ClienteContextoModel(TipoPermiso.EMPRESA, EmpresaId.Value);
				else if (LicenciaId.HasValue)
					return new ClienteContextoModel(TipoPermiso.LICENCIA, LicenciaId.Value);
				else
					return null;
			}
		}

		public int? EmpresaId
		{
			get
			{
				var id = AppSettings.GetValueOrDefault<int>(EmpresaIdKey, EmpresaIdDefault);
				return (id == EmpresaIdDefault) ? (int?)null : id;
			}
			set
			{
				if (value.HasValue)
				{
					// Clearing goes through the LicenciaId setter with null, which only stores -1
					// and does not call back into EmpresaId, so there is no recursion.
					LicenciaId = null;
					AppSettings.AddOrUpdateValue(EmpresaIdKey, value.Value);
				}
				else
					AppSettings.AddOrUpdateValue(EmpresaIdKey, EmpresaIdDefault);
			}
		}

		public int? LicenciaId
		{
			get
			{
				var id = AppSettings.GetValueOrDefault<int>(LicenciaIdKey, LicenciaIdDefault);
				return (id == LicenciaIdDefault) ? (int?)null : id;
			}
			set
			{
				if (value.HasValue)
				{
					// Same exclusion in the other direction: setting a licence stores -1 for the
					// empresa id.
					EmpresaId = null;
					AppSettings.AddOrUpdateValue(LicenciaIdKey, value.Value);
				}
				else
					AppSettings.AddOrUpdateValue(LicenciaIdKey, LicenciaIdDefault);
			}
		}

		public string PaisSeleccionado
		{
			get => AppSettings.GetValueOrDefault<string>(PaisSeleccionadoKey, PaisSeleccionadoDefault);
			set => AppSettings.AddOrUpdateValue(PaisSeleccionadoKey, value);
		}

		public string EstadoSeleccionado
		{
			get => AppSettings.GetValueOrDefault<string>(EstadoSeleccionadoKey, EstadoSeleccionadoDefault);
			set => AppSettings.AddOrUpdateValue(EstadoSeleccionadoKey, value);
		}

		public string CiudadSeleccionada
		{
			get => AppSettings.GetValueOrDefault<string>(CiudadSeleccionadaKey, CiudadSeleccionadaDefault);
			set => AppSettings.AddOrUpdateValue(CiudadSeleccionadaKey, value);
		}

		public string CurrentUserName
		{
			get => AppSettings.GetValueOrDefault<string>(CurrentUserNameKey, CurrentUserNameDefault);
			set => AppSettings.AddOrUpdateValue(CurrentUserNameKey, value);
		}

		public string AuthToken
		{
			get => AppSettings.GetValueOrDefault<string>(AuthTokenKey, AuthTokenDefault);
			set => AppSettings.AddOrUpdateValue(AuthTokenKey, value);
		}

		public DateTime? AuthServiceExpiration
		{
			get
			{
				var ticks = AppSettings.GetValueOrDefault<long>(AuthServiceExpirationKey, AuthServiceExpirationDefault);
				// Only the ticks are stored, so a UTC expiry comes back with
				// DateTimeKind.Unspecified.
				return (ticks == AuthServiceExpirationDefault) ? (DateTime?)null : new DateTime(ticks);
			}
			set
			{
				// Storing the default makes the getter report null afterwards.
				if(!value.HasValue)
					AppSettings.AddOrUpdateValue(AuthServiceExpirationKey, AuthServiceExpirationDefault);
				else
					AppSettings.AddOrUpdateValue(AuthServiceExpirationKey, value.Value.Ticks);
			}
		}

		public DateTime? UltimaActualizacion
		{
			get
			{
				var ticks = AppSettings.GetValueOrDefault<long>(UltimaActualizacionOfflineKey, UltimaActualizacionDefault);
				// Same sentinel rule as the auth expiry: an unset or cleared date reads as null.
				return (ticks == UltimaActualizacionDefault) ? (DateTime?)null : new DateTime(ticks);
			}
			set
			{
				if (!value.HasValue)
					AppSettings.AddOrUpdateValue(UltimaActualizacionOfflineKey, UltimaActualizacionDefault);
				else
					AppSettings.AddOrUpdateValue(UltimaActualizacionOfflineKey, value.Value.Ticks);
			}
		}
	}
}
