/*
 * Builds a filter edit page, passing the filter explicitly and resolving any other constructor
 * arguments from services.
 */
namespace TalneNex.Tortarex.ViewModels;

using Microsoft.Extensions.DependencyInjection;

public class FilterConfigPageVMFactory(IServiceProvider services)
{
    public FilterConfigPageVM CreateInstance(Models.Filter filter) =>
        ActivatorUtilities.CreateInstance<FilterConfigPageVM>(services, [filter]);
}
