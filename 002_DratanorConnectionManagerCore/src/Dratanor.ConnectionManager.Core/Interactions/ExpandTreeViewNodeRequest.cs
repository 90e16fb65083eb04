/*
 * Request payload naming a tree node view model to expand, with a stack of parent models.
 */
using System.Collections.Generic;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Interactions;

public class ExpandTreeViewNodeRequest
{
    public RepositoryEntityViewModel NodeViewModel { get; set; }
    public Stack<object> ParentModels { get; set; }
}
