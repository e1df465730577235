/*
 * String constants used as key names. Several values differ from their identifiers, for example
 * HandShake is "key_hand_shake" and PUNC_REMINDER is "pref_key_is_punch_reminder", so refer to the
 * constant rather than the literal. All twelve values are distinct.
 */
namespace PelriTra
{
        /// <summary>
        /// Every member is a const, so its value is compiled into each place that references it.
        /// </summary>
        public class DataStorageKeys
        {
                public const string KEY_TOKEN = "key_token";
                public const string KEY_COMPANY = "key_company";
                public const string HandShake = "key_hand_shake";
                public const string KEY_USER_NAME = "key_user_name";
                public const string PREF_KEY_SERVER_IP = "pref_key_server_ip";
                public const string PREF_KEY_IS_SELF_HOSTED = "pref_key_is_self_hosted";
                public const string PREF_KEY_SCHEDULE_VIEW_TYPE = "pref_key_schedule_view_type";
                public const string PREF_KEY_IS_ADMIN = "pref_key_is_administrator";
                public const string PUNC_REMINDER = "pref_key_is_punch_reminder";
                public const string PUNC_REMINDER_HOURS = "pref_key_is_punch_reminder_ours";
                public const string PUNC_REMINDER_MINUTES = "pref_key_is_punch_reminder_minutes";
                public const string KEY_SHA = "key_sha";
        }
}
