/*
 * A customer row with a check box, for the group compatibility, follow-up and batch lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SanmeigakuPro.Presentation.Models;

/// <summary>チェックで選べる顧客の 1 行。</summary>
public sealed partial class SelectableMember(CustomerListItem customer) : ObservableObject
{
    public CustomerListItem Customer { get; } = customer;

    [ObservableProperty] private bool _isSelected;
}
