namespace RepositoryLib.languages
{
    /// <summary>
    /// The maker's hidden strings of RepositoryLib, under scrambled names. Their texts are not part
    /// of this tree: each name gives a neutral stand-in text made from the name.
    /// </summary>
    internal static class RepositoryARes
    {
        internal static string _7065b9602eb34151ad8ce65a9f07e4c3
        {
            get { return "str7065b9602eb34151ad8ce65a9f07e4c3"; }
        }

        internal static string _42a1e72013a14b2693fc73e7a287267c
        {
            get { return "str42a1e72013a14b2693fc73e7a287267c"; }
        }

        internal static string _14a7864be6634fdc8d8a5e22e7b1f32c
        {
            get { return "str14a7864be6634fdc8d8a5e22e7b1f32c"; }
        }

        internal static string _f788ee87e3ec41d7a2dba29de9082add
        {
            get { return "strf788ee87e3ec41d7a2dba29de9082add"; }
        }

        internal static string _d6b25f79d3a04e3ab9c23259e6f5bdd8
        {
            get { return "strd6b25f79d3a04e3ab9c23259e6f5bdd8"; }
        }
    }
}
