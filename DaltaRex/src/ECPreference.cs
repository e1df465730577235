/*
 * Wraps the default shared preferences for one Context. Reads return string.Empty, 0 or false when
 * a key is absent, and each write is committed synchronously before the method returns.
 */
using Android.Content;
using Android.Preferences;
using PelriTra;

namespace DaltaRex
{
	public sealed class ECPreference
	{
		private Context _context;
		public DataStorageKeys key;

		public ECPreference(Context context)
		{
			this._context = context;
			this.key = new DataStorageKeys();
		}

		public string GetString(string key)
		{
			// A missing key reads as string.Empty, so a caller cannot tell an unset key from a
			// stored empty string.
			return PreferenceManager.GetDefaultSharedPreferences(this._context).GetString(key, string.Empty);
		}

		public void PutString(string key, string value)
		{
			PreferenceManager.GetDefaultSharedPreferences(this._context).Edit().PutString(key, value).Commit();
		}

		public int GetInt(string key)
		{
			return PreferenceManager.GetDefaultSharedPreferences(_context).GetInt(key, 0);
		}

		public void PutInt(string key, int value)
		{
			PreferenceManager.GetDefaultSharedPreferences(_context).Edit().PutInt(key, value).Commit();
		}

		public bool GetBoolean(string key)
		{
			return PreferenceManager.GetDefaultSharedPreferences(this._context).GetBoolean(key, false);
		}

		public void PutBoolean(string key, bool value)
		{
			PreferenceManager.GetDefaultSharedPreferences(this._context).Edit().PutBoolean(key, value).Commit();
		}

		public void Remove(string key)
		{
			PreferenceManager.GetDefaultSharedPreferences(_context).Edit().Remove(key).Commit();
		}
	}	
}
