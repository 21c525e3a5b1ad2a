namespace Spi4000App
{
    /// <summary>
    /// The company details shown in reports. The customize-settings page edits a pending copy
    /// (g.CompanyInfoPending) and copies it into g.Data.m_CompanyInfo when applied.
    /// </summary>
    public class CompanyInfo
    {
        public string m_CompanyName = "";

        public void Copy(CompanyInfo other)
        {
            m_CompanyName = other.m_CompanyName;
        }
    }
}
