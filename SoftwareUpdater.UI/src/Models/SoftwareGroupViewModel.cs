/*
 * A list of software view models that also carries a full title and a short title, giving each
 * group of software its own labels.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.UI.ViewModels;
using System.Collections.Generic;

namespace SoftwareUpdater.UI.Models
{
    public class SoftwareGroupViewModel : List<SoftwareViewModel>
    {
        public string Title { get; private set; }
        public string ShortTitle { get; private set; }

        public SoftwareGroupViewModel(string title, string shortTitle)
        {
            Title = title;
            ShortTitle = shortTitle;
        }

    }
}
