namespace CalsaTro.Core
{
    /// <summary>
    /// Layout of a body line. The add-in's names are aliases: SignName is bold and centred
    /// (authority line, "QUYẾT ĐỊNH:", chapters), ClauseTitle italic and centred (the note under
    /// the title), Name bold (section headings), Body the grounds ("Căn cứ ...").
    /// </summary>
    public enum BodyKind
    {
        Text,
        Basis,
        Center,
        Heading,
        Note,
        Article,

        Body = Basis,
        SignName = Center,
        ClauseTitle = Note,
        Name = Heading,
    }

    /// <summary>
    /// Signature block. Single is the one-signer block; the others are two columns. Only the
    /// two-party layout shows the right party's position.
    /// </summary>
    public enum SignatureLayout
    {
        Single = 0,
        Minutes,
        TwoParties,

        WithPosition = TwoParties,
    }
}
