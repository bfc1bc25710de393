namespace SelmeZa.ModelCS
{
    /// <summary>
    /// A brand or category with its stock, product count and last count date.
    /// </summary>
    public class Model_GetBM
    {
        public string M_Bm { get; set; }
        public int M_Q { get; set; }
        public int M_Qcnt { get; set; }
        public string M_Wdate { get; set; }

        public Model_GetBM(string m_bm, int m_q, int m_qcnt, string m_wdate)
        {
            M_Bm = m_bm;
            M_Q = m_q;
            M_Qcnt = m_qcnt;
            M_Wdate = m_wdate;
        }
    }
}
