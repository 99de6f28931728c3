// Stand-in for the broker's trading server, used for development and tests.
namespace TradeServer
{
    /// <summary>The one place where the services are registered: add one line per service.</summary>
    public static class Services
    {
        public static void RegisterAll(Server server, Store store)
        {
            new LoginService(store).Register(server);
            new StockQueryService(store, Reference.Load(Reference.DefaultFile)).Register(server);
            new NoticeService(Reference.Load(Reference.DefaultFile)).Register(server);
            new MoneyService(store).Register(server);
            new OrderService(store).Register(server);
            new ReportService(store).Register(server);
            new FuturesQueryService(store).Register(server);
            new OptionApplyService(store).Register(server);
            new ForeignQueryService(store).Register(server);
        }
    }
}
