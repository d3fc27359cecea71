/*
 * Rebuilds one certificate with its private key from a PKCS#12 blob held as Base64 text, so tests
 * that need TLS get it without any file or certificate store. Load is the only entry point: it
 * decodes the text and opens the blob with its password on every call. Each caller therefore gets
 * a new, independent X509Certificate2 and should dispose it when done.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.Tests.Reports
{
    /// <summary>
    /// A self-signed certificate for CN=localhost with its key (PKCS#12, password "p"), made once
    /// with openssl for the SMTP server of the tests; no client trusts it.
    /// </summary>
    internal static class TestCertificate
    {
        /// <summary>
        /// Base64 of the whole PKCS#12 file, joined from these literals by +.
        /// Convert.FromBase64String sees only the joined text, so a character changed, dropped or
        /// added in any piece makes Load throw FormatException or hands the constructor a blob it
        /// rejects. Replacing the certificate means replacing every piece together.
        /// </summary>
        private const string Pfx =
            "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcB" +
            "MBwGCiqGSIb3DQEMAQMwDgQIHWtstX6KW+0CAggAgIIDaPynaAp8pKXOYgnMEOokbNExXXPCNco9sLpJlh/q78nPfYqm1PNxVjY5" +
            "jERyD61y0HJ18v9Pz328DBbZFZrD2BCKQ1WecvNfRUwTndtflPIkA3AujA29Rvx78W9imP/o/lWj55kznFAx9Qyb6lhLB65oqbcn" +
            "8XBrul1e3ELo3Q2cqXTstoUy8+u+IeStZ28L5q8Y2NQcx+fZL5WrXxgLp+CYF8tO31LCLw5D9C2Z331eYCk3RVNUGiW9SIKt8yYz" +
            "nT3Z4YDo7Hhy0KyAmsVIvuqwQPVcRjiIlicm3RjtyOX9cvoaPBvm+QhYBZP0P6rvVl7GPJrYpEUVooMEFOO8+EAJ0e/8GjduVMNt" +
            "shPKIqMW9GdeBMSGjti2inEY/BryLZy2nYiq/6f4aHNJMYrbON+qb5nJxaKlVh6x7Ej0RX9Jt3EhWICw0L5vbVAKE3E2Ib+upqkc" +
            "Nbowo6J0IQMAIcXfu3/xjDOJHuuWZJxvfRuMWfb8feHydP0kkChTMHFI/xIMkXCepf9t2JicjujLLJvpuFNjlll56BvyTTK70F/o" +
            "SB/FJLlDgxWqpXO5X20aMyf8oikEFByuCBD7Z57315S+iZKTyIx2Coh6jRcDlOqVIPsaodVj5+J7rjFsCo3u6NuxAjJAtQjawAU8" +
            "P/htR93lByTxcbIvhfswPekxA1XOxXCSbl+EJtuykD2QxXY8kOKRQQpd8OFry7/3pa+6R+0BSN/2rHUJ7bRrd5RHYpHBdvSRg2ch" +
            "pQdunuyL0tvFMQJWp+tfgAZiSornLxqd9/kubex6k2oEGp+EkjHnL0ogf5qJdEYVv64qV+OJ5TLCPkXt3iryZiAe8EHi8NNaAU/4" +
            "V/N3mUD+GHWkJLtu7xw1PfpTs6LecCVq7XzjVCNTfqEkuAWKszCoZeeHYqAYe/hSE7v47y47pTP/MjcLL5crL6LN2i/ndPsK2QHH" +
            "FgGVzDhqeC0nQCp7cmNJo/G1wdKr4bbsNMYnSwhNJPCSTb29QBK9hfk8ZhnktORohucAMU2i+X8gcr2ADZF6lveIXdAe59h77i1q" +
            "vzaqzokhmbUXJb2+FTd5rYNJSOgT1gibssVDOuif6hYxW/6HXRaziNxQSaYjn8naLNxpL3dJj7US26Fc7kNdg+obvFLWfZwNr8v9" +
            "5tm0Er3cMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4E" +
            "CFlBDVUjyCDgAgIIAASCBMgqu3MwTBenvGqYKHPBAalLG/p6nd830Xyeej+RDiCGXESU8wLpqsdgN848fqsWDfw6GuKoxti0bi87" +
            "HeHR5wC9FdO4UEZMIGgsukXlzxgNPnkpeR4XH2JGfJlbB8IYbOcq2m9TxFm+zRqFVWMBrLZRpO8C3mN0jQNGxVNtdDW8eDzFjwBt" +
            "f3sPjJ1XY9fos4olGy+VB7rwm7/RUeP9iUIDT7z7xXBzWcUwrtS6cfo4Ds+MKT4XTh5cWtWYE1aB2mT24PzvzFvenHwJqcrhN2GJ" +
            "g9lCfBMKSzCHifOo/NCmagTrByIo0r7qzl4Bi+XaZsj9JsxGnGidjjO7Vg95e528FcqbcuyPNvlZUdkMvve5G0OvRLvMjX9TJgXf" +
            "XkL2guHgA1kLJh0jWCFFFk5zpv+t6XuD/1obUpHGNMx6vDBtYbRFj6GryE0ue0qibOt8eX0PNCjQxCmnmyI/hHhV+ow+ZfyFjDIb" +
            "LKvsHosSOMhUl/5JgaSpQMQKRoglUoUF3yyZexVLuYgbDiojSXYJ5RciLJiPhfThjJfCYe52eNNn1HQKfevK70kmh2163JROF+zt" +
            "EXQOA3QMwGQlPQSHztAVxalJ9C4fcDgdsRbvilRtOG5+V8JwJ1QbX//jtpPsiED4B/ZfZd7kTQbfkOwiNgDMDrJFGifYN3xhPYTE" +
            "q8NqSYg+hx7aE6fg6HSkzeYqBVRB2IJetzJnUkZRcmpAJOFsoXdwJ76ARPjmzPtHL7/00iBinGwPx0JYBFuv8lPJgIynhtE92Lb1" +
            "A1P3KTICzspCciXnSdB0cY2MyWzn7byjlA2R2vuxzqLANr16AjSVc6lB+kh10mLMZk3i24GHt1SHheJwbIgDj5UcKWzMzDbSFXYv" +
            "qOAofkYE8Qkov8wqF4r4JGUdgadr88BqpwzNp3Kb4sR/gPCPB0tniwNlC1lH/V/dchAdpO5YVDA1RvsFGBrtkP5BzllDjn63lh5h" +
            "xiLdpknvuICGU7QZKs1Kpmyp4VXcTfjEq9AiNcQy+xBPxStMCXNMZgW/M6M5Piy0rES9e9wI9fpk2nnXXXBWIZNU8Ib9nm7Jl5tU" +
            "1GM7BYqVYpOr7qPJ3VVABHyJbl98q+PwabQTT445bRSG7mr468iwucLCsfIxoVYdeAFTzkKzZWztzhsYUWeM5yoOEtN7P7J3p+GP" +
            "kBvSfZqQx9YlE6tmpwNUFVSnqHU6g4IJo6JCFMUxIOXc2/5ul7CVeUhfqEgqpVPJNasI4zCV5j/LH0d1SE0geC8k7hl13fwrGaCM" +
            "ZbbfUIhv7UOcjxAD0wSZ63oAWT0amWHY8JwIMBW3ygdNXHGy7zZ2PHFPYGchycyv7FCf1obfjUh7c8cBqK5PB7Vc8iSeer0F/QwY" +
            "3QLuKbeR2YPxuri3tFYaSxPUa2NzV+sW8AvpzfYWqdr+gCGvGIuTbnvxxJbf5JQA3A43+/mocf4MUhtyfzsXhFpD35ign+pr0ZEB" +
            "Ww3rPzbwCnmwpvx+9ojJHGiLY71yeEjt/J5NaR2Cj92rP+cfaEn2TPrN7M93phtRKTNUc2G4SBg31dyakseJfgTfuV58NunvvcaN" +
            "Um52G9Fak39a5w4HINtLKzJlqQlMp4aKuP5Wfw4xtbUlTdwH6hQ/cEIxJTAjBgkqhkiG9w0BCRUxFgQU7Uh0i+G/zO0BIV4X2QUe" +
            "/Knz9yswMTAhMAkGBSsOAwIaBQAEFBnOttHWRP1gsMxSEDEeeHxNfk92BAjZ7z5DboQR1QICCAA=";

        /// <summary>
        /// Returns a new certificate object per call rather than a cached one, so disposing it in
        /// one test cannot break another; the cost is a fresh decode and key import each time.
        /// </summary>
        public static X509Certificate2 Load()
        {
            // The password must be the one the blob was written with, or the constructor throws
            // CryptographicException. Exportable marks the imported private key as exportable, so
            // a test may write the certificate back out with its key, for example through Export
            // with X509ContentType.Pfx.
            return new X509Certificate2(Convert.FromBase64String(Pfx), "p", X509KeyStorageFlags.Exportable);
        }
    }
}
