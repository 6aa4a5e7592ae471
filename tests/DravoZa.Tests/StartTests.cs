using System.Net;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Tests;

public class StartTests
{
    [Fact]
    public async Task AdminSignsInAndSeesTheScreens()
    {
        using var app = new TestApp();
        var anonymous = app.CreateClient(new() { AllowAutoRedirect = false });
        Assert.StartsWith("/Account/Login", (await anonymous.GetAsync("/Contacts")).Headers.Location?.PathAndQuery);

        var client = await app.SignInAsync();
        var overview = await client.GetStringAsync("/");
        Assert.Contains("Sign out", overview);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Contacts")).StatusCode);
    }
}
