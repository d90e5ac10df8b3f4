/*
 * Carries the identity sent in each upload's header. The constructor fills it from ActKeyData and
 * the three contract codes read from the native log, and AgyoActLogConverter copies it field by
 * field.
 */
namespace LOGGDPR
{
    public class SenderInfo
    {
        public SenderInfo()
        {

        }

        public SenderInfo(ActKeyData actKey, string tsIdInstallationCode, string tsIdEnvironmentCode, string tsIdCompanyCode)
        {
            this.ProductName = "ESA";
            // VatCode and TaxId both take the same trimmed pariva value.
            this.VatCode = actKey.pariva.Trim();
            this.TaxId = actKey.pariva.Trim();
            // prodotto is concatenated untrimmed, so any padding it has stays inside the licence,
            // and SystemInstallation repeats this licence string.
            this.Licence = "ESA" + actKey.prodotto + actKey.rilascio.Trim();
            this.TsIdInstallationCode = tsIdInstallationCode.Trim(); //PARAMETRO DA CONTRATTO
            this.TsIdEnvironmentCode = tsIdEnvironmentCode.Trim();//PARAMETRO DA CONTRATTO
            this.TsIdCompanyCode = tsIdCompanyCode.Trim();//PARAMETRO DA CONTRATTO
            this.Owner = actKey.ragsoc.Trim();
            this.Tenant = "";
            this.SystemInstallation = this.Licence; // CODICE INSTALLAZIONE
            this.Hostname = System.Environment.MachineName;
        }

        public string ProductName { get; set; }
        public string VatCode { get; set; }
        public string TaxId { get; set; }
        public string Licence { get; set; }
        public string TsIdInstallationCode { get; set; }
        public string TsIdEnvironmentCode { get; set; }
        public string TsIdCompanyCode { get; set; }
        public string Owner { get; set; }
        public string Tenant { get; set; }
        public string SystemInstallation { get; set; }
        public string Hostname { get; set; }
    }
}
