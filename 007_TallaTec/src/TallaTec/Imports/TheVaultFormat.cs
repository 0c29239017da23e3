namespace TallaTec.Imports
{
    // The export that TopSecretFormat reads is The Vault's: its instructions are The Vault's.
    public class TheVaultFormat : TopSecretFormat
    {
        private const string NAME = "The Vault";

        public override string Name => NAME;
    }
}
