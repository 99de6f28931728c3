/*
 * Holds one account record as public fields. The MB123 and MB125 parsers fill the wire fields of
 * each record, copy the message id into login_id and keep the record's 50 reserved bytes in temp.
 * Those parsers leave department, Sub_topic, Sub_topic_inbound, is_first and ca_cert_no at their
 * defaults.
 */
namespace VelneNo
{ 
    #region class Account
    public class Account
    {
        public char account_type;

        public string branch_code;

        public string comp_code;

        public string account_id;

        public string subaccount_id;

        public string department;

        public string sales_code;

        public char is_foreign;

        public char customer_type;

        public char do_cert;

        public char internal_order;

        public char day_trade;

        public char is_speed_act;

        public char is_MIT;

        public char is_WLT;

        public char actKind;

        public byte[] temp;

        public string Sub_topic;

        public string Sub_topic_inbound;

        public string login_id;

        public char is_ST;

        public char AC_CREDITION;

        public char AUTHORIZED;

        public string Birthday;

        public bool is_first = false;
        public string ca_cert_no = null;
    }
    #endregion
}
