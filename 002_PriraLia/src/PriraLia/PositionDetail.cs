/*
 * A plain data holder for one position row, with no behavior: identifiers and flags as strings and
 * chars, quantity as int, prices and margins as decimal.
 */
namespace PriraLia
{
    public class PositionDetail
    {
        public string broker_id;

        public string account;

        public string subaccount;

        public string ord_no;

        public string trade_date;

        public string com_id;

        public char bs;

        public char com_type;

        public char cp;

        public decimal strike_price;

        public string com_ym;

        public int qty;

        public string currency;

        public decimal deal_price;

        public decimal prt_los;

        public decimal initial_margin;

        public decimal mt_margin;

        public decimal clearing_margin;
    }
}
