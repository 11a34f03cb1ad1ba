// Stand-in for Common.Tools, the maker's own shared library, which is not published: only what
// ProductAnalyticsSender calls. The environment comes from ZENDETO_ENVIRONMENT; only "Production"
// means production, anything else (or nothing) is staging.
namespace Common.Tools
{
    public interface IEnvironmentProvider
    {
        ProductEnvironment GetEnvironment();
    }

    public class ProductEnvironment
    {
        private readonly string _name;

        public ProductEnvironment(string name)
        {
            _name = name;
        }

        public bool IsProduction() => _name == "Production";
    }

    public class EnvironmentProvider : IEnvironmentProvider
    {
        public ProductEnvironment GetEnvironment() =>
            new ProductEnvironment(System.Environment.GetEnvironmentVariable("ZENDETO_ENVIRONMENT"));
    }
}
