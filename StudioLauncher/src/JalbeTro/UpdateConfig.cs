/*
 * Holds the update server's base address and the RSA public key that update signatures are checked
 * against, both as compile-time constants.
 */
namespace JalbeTro
{
    /// <summary>
    /// Compile-time defaults for official updates over PLAIN HTTP.
    /// HTTP does NOT encrypt the connection.
    /// Security comes ONLY from the RSA signature check;
    /// the client embeds only this PUBLIC key.
    /// </summary>
    public static class UpdateConfig
    {
        /// <summary>
        /// A const is copied into each referencing assembly, so changing it needs those rebuilt;
        /// the trailing slash lets relative paths resolve beneath it.
        /// </summary>
        public const string BaseUrl = "http://203.0.113.10:40500/";

        /// <summary>
        /// Kept in the XML key layout that RSA's FromXmlString reads.
        /// </summary>
        public const string PublicKey =
@"<RSAKeyValue><Modulus>tBQDTNoefVrA7rrT4sceEMS3GsBT6rAzKVtnd4CAUf6GA8zZ6cpTfT4P2jIUaSbrMnmHg9reY4exQcUxL36o7ThU3FyHB/3jVNkhLhRVMILcsqO3Kf+iJYr5yng7MXjer89YTKJ6LhAPR53b1IMnHMqVp/Mf9CVAJ+oeGroYU2DW1GLdtpJY6ps0XUIwhyuBkob9Zh6mfugRzklNCmgTAjK48japNzDr+rw97wMEGIr0+bl//PEuTPLMkFxhg+GFHlM1QEBYiKBScbTRTwVPmNVEUwarWIsiHP7F1/FYbLw9HetmmD+dTRffm05WC+fD3FTyXAINtlI3/LZSwS6k/9brXtBy33RqIbo78UooG5CSKcRSE1q4K6KUMZ8ckaJAcRkkyV6MRWSGnm4QaTsbaNc5Lc6R5yZOhVWH7pTenb2JZ1S7oOutZWOjs/k+emqRI7D0SMIc71NG4iD1Bw+EKikayageKAWieigdMPaU9CbiGTk7eVMCfAb5t+JA06/1</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
