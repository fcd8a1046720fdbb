/*
 * Loads and saves the user's custom profile; null from Load means nothing usable was saved.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Rulesets;

/// <summary>ユーザー定義流派のカスタム設定を永続化するストア（端末ローカル）。</summary>
public interface IUserRuleSetStore
{
    /// <summary>保存済みの設定。未保存なら null（カタログ既定を使う）。</summary>
    CalculationProfile? Load();

    void Save(CalculationProfile profile);
}
