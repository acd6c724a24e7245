/// <summary>
/// The game's languages. NUM_LANGUAGES equals 10, the count before it, so EnglishFormatted lies
/// outside that count.
/// </summary>
public enum Language {
    English,
    French,
    Italian,
    German,
    Spanish,
    Russian,
    Turkish,
    Dutch,
    Polish,
    BrazilianPortuguese,
    NUM_LANGUAGES,
	EnglishFormatted
}
