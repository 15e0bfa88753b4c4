/*
 * Maps message keys to display strings for each language. StringType lists the keys: a few common
 * button labels, server and client error messages grouped by prefix, and a non key.
 * japaneseStrings holds the text for each key, and languageTypes indexes such tables by
 * LanguageType. GetString looks a key up in the table for the requested language; its one-argument
 * overload uses the language stored in PlayData.Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Project.Common
{
    public class MultilingualString
    {
        /// <summary>
        /// Keys for text lookup; each member needs an entry in every table it is read from, because
        /// the dictionary indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        public enum StringType
        {
            common_back,
            common_finish,
            common_cancel,
            common_yes,
            common_no,

            /// <summary>
            /// Error keys, grouped by the word after error_, such as auth, friend, gacha, guild or
            /// billing.
            /// </summary>
            error_network,
            error_unknown,
            error_timeout,
            error_systemerror,
            error_servermaintenance,
            error_servererror,
            error_sessionnotfound,
            error_sessiontimeout,
            error_clappversion,
            error_cldataversion,
            error_clapplereview,
            error_clgotostaging,
            error_requestnotfound,
            error_requestillegal,
            error_db_connecterror,
            error_db_sqlerror,
            error_auth_ngword,
            error_auth_ngchar,
            error_auth_notfound,
            error_auth_overlen,
            error_auth_banned,
            error_auth_migration,
            error_home_overlen,
            error_home_ngword,
            error_home_ngchar,
            error_pbox_over_stack,
            error_pbox_empty,
            error_friend_over_limit,
            error_friend_over_limit_ptnr,
            error_friend_code_not_found,
            error_friend_code_already,
            error_friend_code_myself,
            error_inventory_max_stamina,
            error_inventory_stack_mismatch,
            error_inventory_myset_notfound,
            error_inventory_myset_overlength,
            error_inventory_myset_ngword,
            error_gacha_notfound,
            error_gacha_expired,
            error_gacha_not_enough,
            error_gacha_play_failed,
            error_gacha_point_strange,
            error_quest_invalid_param,
            error_profile_badlen,
            error_profile_invalid_chartype,
            error_profile_premium_icon,
            error_guild_notmember,
            error_guild_banned,
            error_guild_name_empty,
            error_guild_overlen,
            error_guild_ngchar,
            error_guild_code_empty,
            error_guild_code_expire,
            error_guild_code_notfound,
            error_guild_member_max,
            error_guild_closed,
            error_guild_already_join,
            error_billing_invalid_receipt,
            error_billing_canceled,
            error_billing_duplication_erceipt,
            open_bata_error,
            /// <summary>
            /// Maps to an empty string in japaneseStrings, so looking it up returns text of length
            /// zero instead of throwing.
            /// </summary>
            non
        }

        /// <summary>
        /// Japanese text for each StringType member, one entry apiece. The collection initializer
        /// calls Add, so a repeated key would throw when the class is first used. Several keys
        /// share the same text, such as the three over-length errors. A \n inside a value is a line
        /// break shown by the displaying text component.
        /// </summary>
        private static Dictionary<StringType, string> japaneseStrings = new Dictionary<StringType, string>
        {
            {StringType.common_back,"戻る"},
            {StringType.common_finish,"完了"},
            {StringType.common_cancel,"キャンセル"},
            {StringType.common_yes,"はい"},
            {StringType.common_no,"いいえ"},

            {StringType.error_network,"ネットワークに接続できませんでした。"},
            {StringType.error_unknown,"通信できません"},
            {StringType.error_timeout,"タイムアウト"},
            {StringType.error_systemerror,"ネットワークに\n接続されていません"},
            {StringType.error_servermaintenance,"メンテナンス中です。"},
            {StringType.error_servererror,"致命的なサーバーエラーが発生しました"},
            {StringType.error_sessionnotfound,"セッションが見つかりません。"},
            {StringType.error_sessiontimeout,"セッションタイムアウト"},
            {StringType.error_clappversion,"新しいバージョンのアプリに\nダウンロードしてください"},
            {StringType.error_cldataversion,"データバージョンが不正です。"},
            {StringType.error_clapplereview,"APPLE審査からのアクセスです"},
            {StringType.error_clgotostaging,"ステージングIPアドレス"},
            {StringType.error_requestnotfound,"存在しないURLに\nアクセスしました"},
            {StringType.error_requestillegal,"不正なリクエストです。"},
            {StringType.error_db_connecterror,"データベースに接続できませんでした"},
            {StringType.error_db_sqlerror,"ネットワークにて\nエラーが発生しました"},
            {StringType.error_auth_ngword,"不適切なワードが含まれています。"},
            {StringType.error_auth_ngchar,"使用できない文字列が含まれています。"},
            {StringType.error_auth_notfound,"アカウントが見つかりません。"},
            {StringType.error_auth_overlen,"文字数が多すぎます。"},
            {StringType.error_auth_banned,"このアカウントはご利用できません。"},
            {StringType.error_auth_migration,"ユーザーコードか引き継ぎパスワードが間違っています。"},
            {StringType.error_home_overlen,"文字数が多すぎます。"},
            {StringType.error_home_ngword,"不適切なワードが含まれています。"},
            {StringType.error_home_ngchar,"使用できない文字が含まれています。"},
            {StringType.error_pbox_over_stack,"スタック上限を越えるため\n受け取ることが出来ませんでした"},
            {StringType.error_pbox_empty,"プレゼントボックスに\nアイテムはありません"},
            {StringType.error_friend_over_limit,"フレンド登録上限に達しています。"},
            {StringType.error_friend_over_limit_ptnr,"相手のフレンド登録数が上限に達しています。"},
            {StringType.error_friend_code_not_found,"入力されたユーザーコードに該当するユーザーが見つかりません。"},
            {StringType.error_friend_code_already,"既にフレンド登録されています。"},
            {StringType.error_friend_code_myself,"自分をフレンドに登録することはできません。"},
            {StringType.error_inventory_max_stamina,"バッテリーは現在最大です。"},
            {StringType.error_inventory_stack_mismatch,"アイテム数に不整合が起きました。"},
            {StringType.error_inventory_myset_notfound,"指定されたマイセットが見つかりませんでした。"},
            {StringType.error_inventory_myset_overlength,"マイセット名の文字数がオーバー指定ます。"},
            {StringType.error_inventory_myset_ngword,"マイセット名に不適切なワードが含まれています。"},
            {StringType.error_gacha_notfound,"指定されたガチャが見つかりません。"},
            {StringType.error_gacha_expired,"指定されたガチャは開催期間が終了しています。"},
            {StringType.error_gacha_not_enough,"ポイントが不足しています。"},
            {StringType.error_gacha_play_failed,"ガチャでエラーが発生しました。"},
            {StringType.error_gacha_point_strange,"ポイントで不整合が発生しました。"},
            {StringType.error_quest_invalid_param,"不正なクエストパラメータです。"},
            {StringType.error_profile_badlen,"パスワードは半角英数8文字で入力してください。"},
            {StringType.error_profile_invalid_chartype,"使用できない文字が含まれています。¥n半角英数8文字で入力してください。"},
            {StringType.error_profile_premium_icon,"このアイコンに変更するにはプレミアムユーザーになる必要があります。"},
            {StringType.error_guild_notmember,"選択されたギルドのメンバーではありません。"},
            {StringType.error_guild_banned,"このギルドは現在利用できません。"},
            {StringType.error_guild_name_empty,"ギルド名を入力してください。"},
            {StringType.error_guild_overlen,"文字数が多すぎます。"},
            {StringType.error_guild_ngchar,"使用できない文字が含まれています。"},
            {StringType.error_guild_code_empty,"ギルドコードを入力してください。"},
            {StringType.error_guild_code_expire,"ギルドコードの有効期限が切れています。"},
            {StringType.error_guild_code_notfound,"入力されたギルドコードに該当するギルドがありませんでした。"},
            {StringType.error_guild_member_max,"このギルドのメンバー数は上限に達しています。"},
            {StringType.error_guild_closed,"現在メンバーの募集は行っておりません。"},
            {StringType.error_guild_already_join,"既に参加しています。"},
            {StringType.error_billing_invalid_receipt,"不正なレシートです。"},
            {StringType.error_billing_canceled,"自動購読状態がキャンセルされています。"},
            {StringType.error_billing_duplication_erceipt,"過去に使用されたレシートです。"},
            {StringType.open_bata_error,"オープンベータでは使用できません"},
            {StringType.non,""},
        };

        /// <summary>
        /// Per-language lookup tables; holds the same dictionary object as japaneseStrings under
        /// LanguageType.Japanese, which is the only language registered here.
        /// </summary>
        private static Dictionary<LanguageType, Dictionary<StringType, string>> languageTypes = new Dictionary<LanguageType, Dictionary<StringType, string>>
        {
            { LanguageType.Japanese,japaneseStrings },
        };

        /// <summary>
        /// Returns the text for inType by indexing languageTypes and then the inner table; both
        /// indexers throw KeyNotFoundException when their key is absent rather than returning an
        /// empty string.
        /// </summary>
        public static string GetString(LanguageType language, StringType inType)
        {
            // Overwritten by whichever branch below runs.
            string outString = "";

            // Japanese reads its own table; every other LanguageType value is looked up under
            // LanguageType.English.
            if (language == LanguageType.Japanese)
            {
                outString = languageTypes[LanguageType.Japanese][inType];
            }
            else
            {
                outString = languageTypes[LanguageType.English][inType];

            }
            return outString;
        }
        /// <summary>
        /// Uses the player's current language from PlayData.Instance, so it depends on that
        /// singleton being available.
        /// </summary>
        public static string GetString(StringType inType)
        {
            return GetString(PlayData.Instance.Language, inType);
        }
    }
}
