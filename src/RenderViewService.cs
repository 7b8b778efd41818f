/*
 * Renders a Razor view to an HTML string outside a normal action result. It builds an
 * ActionContext from the request's route data and locates the view through the Razor engine. It
 * then fills ViewData with the model and any extra entries and renders into a StringWriter, whose
 * text is returned.
 */
using Infrastructure.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;

public class RenderViewService : IRenderViewService
{
    private readonly IRazorViewEngine _razorViewEngine;
    private readonly ITempDataProvider _tempDataProvider;
    private readonly IServiceProvider _serviceProvider;

    public RenderViewService(
        IRazorViewEngine razorViewEngine,
        ITempDataProvider tempDataProvider,
        IServiceProvider serviceProvider)
    {
        _razorViewEngine = razorViewEngine;
        _tempDataProvider = tempDataProvider;
        _serviceProvider = serviceProvider;
    }

    public async Task<string> RenderViewToStringAsync<TModel>(
        HttpContext httpContext,
        ActionDescriptor actionDescriptor,
        string viewName,
        TModel model,
        Dictionary<string, object?>? viewBagValues = null
        )
    {
        var actionContext = new ActionContext(httpContext, httpContext.GetRouteData(), actionDescriptor);

        using var writer = new StringWriter();

        // Find the view
        var viewResult = _razorViewEngine.FindView(actionContext, viewName, false);
        // A failed lookup throws FileNotFoundException listing every location the engine searched,
        // which shows where the view name was expected.
        if (!viewResult.Success)
        {
            var searchedLocations = string.Join(", ", viewResult.SearchedLocations);
            throw new FileNotFoundException($"View '{viewName}' not found. Searched locations: {searchedLocations}");
        }

        if (viewResult.View == null)
        {
            throw new FileNotFoundException($"View '{viewName}' not found.");
        }

        // An empty metadata provider and fresh model state mean that no validation errors from the
        // request reach the view.
        var viewData = new ViewDataDictionary<TModel>(
            new EmptyModelMetadataProvider(),
            new ModelStateDictionary()
        )
        {
            Model = model
        };

        // Add ViewBag values
        if (viewBagValues != null)
        {
            foreach (var item in viewBagValues)
            {
                // Each entry becomes a ViewData value, which the view can also read through
                // ViewBag.
                viewData[item.Key] = item.Value;
            }
        }

        var tempData = new TempDataDictionary(httpContext, _tempDataProvider);

        var viewContext = new ViewContext(
            actionContext,
            viewResult.View,
            viewData,
            tempData,
            writer,
            new HtmlHelperOptions()
        );

        await viewResult.View.RenderAsync(viewContext);

        // The writer holds the full output only once RenderAsync has completed.
        return writer.ToString();
    }
}
