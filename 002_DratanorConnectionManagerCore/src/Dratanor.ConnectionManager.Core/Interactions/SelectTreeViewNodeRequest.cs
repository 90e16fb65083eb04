/*
 * Request payload naming a tree node view model, its stack of parent models, a clear-selection
 * flag and a sidebar node model type.
 */
using System;
using System.Collections.Generic;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Interactions;

public class SelectTreeViewNodeRequest
{
    public RepositoryEntityViewModel NodeViewModel { get; set; }
    public Stack<object> ParentModels { get; set; }
    public bool ClearSelection { get; set; }
    public Type SidebarNodeModel { get; set; }
}
