namespace CalsaTro.Addin
{
}
