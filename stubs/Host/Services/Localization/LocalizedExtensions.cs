// Stand-in for the host platform's localized-property extensions: the entity's own value (the store keeps one language per text).
using System;
using System.Linq.Expressions;

namespace Nop.Services.Localization
{
    public static class LocalizationExtensions
    {
        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector) =>
            entity == null ? null : keySelector.Compile()(entity);

        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector, int languageId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) =>
            GetLocalized(entity, keySelector);
    }
}
