/*
 * Renders Razor views from this test assembly to strings through RenderViewService inside a
 * freshly built web host. Render adds MVC with the test assembly as an application part. It then
 * resolves the service from a scope and hands it a bare HttpContext whose RequestServices is that
 * scope, together with a fixed model and view data. The tests check the produced HTML and the
 * error raised for an unknown view.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests
{
    public class WelcomeModel
    {
        public string Name { get; set; } = "";
        public int Count { get; set; }
    }

    public class RenderViewServiceTests
    {
        private static async Task<string> Render(string viewName)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Services.AddControllersWithViews().AddApplicationPart(typeof(RenderViewServiceTests).Assembly);
            builder.Services.AddTransient<RenderViewService>();
            await using var app = builder.Build();
            using var scope = app.Services.CreateScope();
            var service = scope.ServiceProvider.GetRequiredService<RenderViewService>();
            // RequestServices is set to the scope's provider so that services needed while
            // rendering resolve from the same scope.
            var httpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            return await service.RenderViewToStringAsync(httpContext, new ActionDescriptor(), viewName,
                new WelcomeModel { Name = "Asha", Count = 3 }, new Dictionary<string, object?> { ["Title"] = "Hi" });
        }

        [Fact]
        public async Task RenderViewToStringAsync_RendersTheModelAndViewBagIntoHtml()
        {
            var html = await Render("Welcome");

            Assert.Contains("<h1>Hi</h1>", html);
            Assert.Contains("<p>Hello Asha, you have 3 new messages.</p>", html);
        }

        [Fact]
        public async Task RenderViewToStringAsync_UnknownViewThrowsWithTheSearchedLocations()
        {
            var error = await Assert.ThrowsAsync<FileNotFoundException>(() => Render("Missing"));

            Assert.Contains("View 'Missing' not found.", error.Message);
            Assert.Contains("/Views/Shared/Missing.cshtml", error.Message);
        }
    }
}
