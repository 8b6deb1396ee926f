/*
 * Starts the web host, registering one shared SQLite SqlSugar client and open-generic repository
 * services for dependency injection.
 */
using Frame.Respository;
using SqlSugar;

internal class Program
{
    private static void Main(string[] args)
    {
        Serve.Run(RunOptions.Default.ConfigureBuilder(builder =>
        {
            // The connection string is read from configuration only when the client is first
            // resolved, and auto-close releases the connection after each operation.
            builder.Services.AddSingleton<ISqlSugarClient>(provider => new SqlSugarScope(new ConnectionConfig
            {
                ConnectionString = provider.GetRequiredService<IConfiguration>().GetConnectionString("Default"),
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true
            }));
            // Open-generic transient mappings give each resolution a new repository closed over
            // the requested entity type.
            builder.Services.AddTransient(typeof(IRepository<>), typeof(Repository<>));
            builder.Services.AddTransient(typeof(IRepositoryBase<>), typeof(RepositoryBase<>));
            builder.Services.AddTransient(typeof(IRepositoryKey<>), typeof(RepositoryKey<>));
        }));
    }
}
