/*
 * Two-letter ISO 639-1 language codes; each underlying value follows declaration order from zero.
 */
namespace Braratec.Shared
{
    public enum LanguageType
    {
        zh,
        en,
        ru,
        es,
        hi,
        ar,
        bn,
        fr,
        id,
        ja,
        ko,
        th,
        vi,
        ms
    }
}
