/*
 * Edit page for one filter. Two properties wrap the filter's type and post-filter as enum entries
 * and write every change straight back to the model.
 */
namespace TalneNex.Tortarex.ViewModels;

using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;

using Device;
using Models;
using Core;
using Core.Utils;

public partial class FilterConfigPageVM : ViewModelBase
{
    /// <summary>
    /// Shared item lists for the two choices, built once for all instances.
    /// </summary>
    public static readonly EnumElementInfo<FilterTypes>[] FilterTypeElements = EnumHelper.Get<FilterTypes>();

    public static readonly EnumElementInfo<PostFilterTypes>[] PostFilterTypeElements =
        EnumHelper.Get<PostFilterTypes>();

    public FilterConfigPageVM(Filter filter)
    {
        Filter = filter;

        // The backing fields are set directly so the change hooks do not run while the page is
        // being built.
        _filterType = EnumHelper.Get(filter.FilterType);
        _postFilter = EnumHelper.Get(filter.PostFilter);
    }

    public Filter Filter { get; }

    [ObservableProperty] private EnumElementInfo<FilterTypes> _filterType;

    partial void OnFilterTypeChanged(EnumElementInfo<FilterTypes> value) => Filter.FilterType = value.Element;

    [ObservableProperty] private EnumElementInfo<PostFilterTypes> _postFilter;

    partial void OnPostFilterChanged(EnumElementInfo<PostFilterTypes> value) => Filter.PostFilter = value.Element;
}
