/*
 * Binds the Service section and registers the EZD HTTP client, one shared send queue, and the
 * license and send hosted services.
 */
using Microsoft.Extensions.Options;
using Service.Ezdrp;
using Service.Services;

var builder = Host.CreateApplicationBuilder(args);

builder.Services.Configure<ServiceOptions>(builder.Configuration.GetSection("Service"));
// ApiUrl is read when each client is created; a missing ApiUrl makes new Uri throw.
builder.Services.AddHttpClient<ApiClient>((services, client) => client.BaseAddress = new Uri(services.GetRequiredService<IOptions<ServiceOptions>>().Value.ApiUrl));
builder.Services.AddSingleton<ISendQueue, SendQueue>();
builder.Services.AddHostedService<LicenseService>();
builder.Services.AddHostedService<SendService>();

builder.Build().Run();
