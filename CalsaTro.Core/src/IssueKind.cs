namespace CalsaTro.Core
{
    /// <summary>
    /// Kind of an Issue. The core emits the first five; the add-in's names are aliases of the
    /// same values.
    /// </summary>
    public enum IssueKind
    {
        Typing,
        Spelling,
        Confusable,
        Spacing,
        Repeat,

        // Telex/VNI keystrokes left in the text ("coong", "co6ng").
        Typo = Typing,
        Confusion = Typing,
        Misspelling = Spelling,
        NotAWord = Spelling,
        OfferAccent = Confusable,
        RepeatedWord = Repeat,
        Mechanical = Spacing,
    }
}
