/*
 * Contract for rendering a named view with a model to a string, using the request's HttpContext
 * and ActionDescriptor and optional ViewBag values.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;

namespace Infrastructure.Services.Contract
{
    public interface IRenderViewService
    {
        Task<string> RenderViewToStringAsync<TModel>(HttpContext httpContext, ActionDescriptor actionDescriptor, string viewName, TModel model, Dictionary<string,object> viewBagValues=null);
    }
}
