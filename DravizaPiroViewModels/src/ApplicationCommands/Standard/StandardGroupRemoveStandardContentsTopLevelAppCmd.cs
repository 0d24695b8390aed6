/*
 * Decides whether removing selected standard contents from their standard groups is offered.
 * CanExecute needs a project that is not password protected and a StandardArea holding at least
 * one standard group. The selection must consist only of StandardContent items, at least one of
 * which belongs to a group. Exceptions are shown in an error dialog and count as not executable.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    public class StandardGroupRemoveStandardContentsTopLevelAppCmd : ApplicationCommandBase
    {
        public StandardGroupRemoveStandardContentsTopLevelAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        { }

        public StandardGroupRemoveStandardContentsTopLevelAppCmd()
        { }

        public override bool CanExecute(object parameter)
        {
            try
            {
                if (_applicationController.GetCurrentProject().IsPasswordProtected)
                    return false;

                StandardArea area = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
                // Without a StandardArea in the project there are no groups to remove from, so the
                // command is disabled.
                if (area == null)
                {
                    return false;
                }

                // area standardcontents need to be at least one standardgroup in area
                if (area.StandardGroups.Count < 1)
                {
                    return false;
                }

                if (ListCompareTools.ContainsOnly(_applicationController.SelectedItems, typeof(StandardContent)))
                {
                    // selected StandardContents need to be in standard group
                    Boolean isStandardGroup = false;
                    // The loop stops at the first content with any group, so one grouped content
                    // is enough even if the others belong to none.
                    foreach (ModelBase sItem in _applicationController.SelectedItems)
                    {
                        if (((sItem as StandardContent).StandardGroups).Count > 0)
                        {
                            isStandardGroup = true;
                            break;
                        }
                    }

                    if (isStandardGroup == true)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }

            // Reached when the selection contains something other than StandardContent, or after
            // an exception has been reported.
            return false;
        }

        public override void Execute(object parameter)
        {
        }
    }
}
