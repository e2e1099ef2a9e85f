/*
 * Presents one related project for display by pairing a ProjectModel with caller-supplied labels
 * and a status string. Prepare stores the InData once, and each public property then reads either
 * from it or from its Model, so no state is computed or cached here.
 */
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.API.Addresses.Projects;
using System;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class RelatedProjectViewModel : ViewModelBase<RelatedProjectViewModel.InData>
    {
        /// <summary>
        /// Null until Prepare runs; every property below reads through it, so reading one earlier
        /// throws NullReferenceException.
        /// </summary>
        protected InData Data { get; private set; }

        public ProjectModel Model => Data.Model;
        public long OrderNumber => Data.Model.OrderNumber;
        public string Description => Data.Model.ProjectDescription;
        public string Name => Data.Model.ProjectName;
        public string OfficialInCharge => Data.Model.OfficialInCharge;
        /// <summary>
        /// ControlNumber exposes the model's KCarrierNumber and is shown with ControlNumberTitle.
        /// </summary>
        public long ControlNumber => Data.Model.KCarrierNumber;

        public string NameTitle => Data.NameTitle;
        public string OfficialInChargeTitle => Data.OfficialInChargeTitle;
        public string ControlNumberTitle => Data.ControlNumberTitle;

        public string Status => Data.Status;
        public string ProjectType => Data.Model.ProjectType;
        public string ProjectKey => Data.Model.ProjectKey;

        public RelatedProjectViewModel(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter) : base(localeAdapter, deviceInfoAdapter)
        {
        }

        public override void Prepare(InData parameter)
        {
            // A null parameter fails here, at preparation, instead of at the first property read;
            // a null Model inside it is not checked.
            Data = parameter ?? throw new ArgumentNullException(nameof(parameter));
        }

        [MvvmCross.Preserve(AllMembers = true)]
        public class InData
        {
            public ProjectModel Model { get; }
            public string NameTitle { get; }
            public string OfficialInChargeTitle { get; }
            public string ControlNumberTitle { get; }
            public string Status { get; }

            /// <summary>
            /// Values are stored as given, and the titles and status are not derived from the
            /// model.
            /// </summary>
            public InData(ProjectModel model, string nameTitle, string officialInChargeTitle, string controlNumberTitle, string status)
            {
                Model = model;
                NameTitle = nameTitle;
                OfficialInChargeTitle = officialInChargeTitle;
                ControlNumberTitle = controlNumberTitle;
                Status = status;
            }
        }
    }
}
