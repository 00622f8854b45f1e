/*
 * Holds a query split into three strings, a prefix, a where clause and a postfix, each freely
 * settable and null until assigned; nothing here joins them.
 */
namespace RUIANSearchAddin.Models
{
    public class FtsQueryDefModel
    {
        private string _prefixClause;
        private string _whereClause;
        private string _postfixClause;

        public string PrefixClause
        {
            get { return _prefixClause; }
            set { _prefixClause = value; }
        }

        public string WhereClause
        {
            get { return _whereClause; }
            set { _whereClause = value; }
        }

        public string PostfixClause
        {
            get { return _postfixClause; }
            set { _postfixClause = value; }
        }
    }
}
