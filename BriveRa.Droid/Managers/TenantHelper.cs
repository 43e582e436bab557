using System;
using System.Text;
using Android.Content;
using BriveRa.Configuration;

namespace BriveRa.Droid.Managers
{
	public static class TenantHelper
	{
		/// <summary>
		/// A tenant id saved in shared preferences takes priority over the configured default,
		/// which is used when no value is stored.
		/// </summary>
		public static string GetTenantId(Context context)
		{
			string sharedPrefFileName = context.Resources.GetString(Resource.String.shared_pref_name);
			ISharedPreferences sharedPref = context.GetSharedPreferences(sharedPrefFileName, FileCreationMode.Private);

			// Chercher le code de municipalité dans les préférences partagées, sinon, on prend celui du fichier de config.
			string cityCodeDefault = ConfigManager.Instance.Config.TenantId;
			string cityCodeKey = context.Resources.GetString(Resource.String.shared_pref_tenant_id_key);
			return sharedPref.GetString(cityCodeKey, cityCodeDefault);
		}
	}
}
