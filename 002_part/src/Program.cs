internal class Program
{
    private static void Main(string[] args)
    {
        System.Serve.Run(System.RunOptions.Default.ConfigureBuilder(delegate(Microsoft.AspNetCore.Builder.WebApplicationBuilder builder)
        {
        }));
    }
}
