/*
 * Wraps one AuditRecord for display and exposes its fields as read-only properties for data
 * binding. Every getter reads through AuditRecord, which puts an empty record in place of a null
 * one. Because of that, a null record from the constructor still yields default values rather than
 * exceptions.
 */
using Valvabex.Generics.Business;
using Valvabex.Security;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.Common;
using System;
using System.Windows;
using Valvabex.UI.ViewModels.Common.Properties;

namespace Valvabex.UI.ViewModels.Common
{
    public class AuditRecordViewModel : NavigationItemViewModel, IHelpAware
    {
        #region Fields
        AuditRecord _auditRecord;
        #endregion Fields

        #region Constructor

        public AuditRecordViewModel(AuditRecord record,
                                    IViewModelsNavigation navigationController,
                                    IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            AuditRecord = record;
        }
        #endregion Constructor

        #region Properties

        public AuditRecord AuditRecord
        {
            get
            {
                // A null record, including one passed to the constructor, is replaced on first
                // read by an empty AuditRecord.
                if (_auditRecord == null)
                    _auditRecord = new AuditRecord();
                return _auditRecord;
            }
            set
            {
                _auditRecord = value;
                // Only "AuditRecord" is raised; the pass-through properties below get no separate
                // notification.
                OnPropertyChanged("AuditRecord");
            }
        }

        protected Guid TypeID { get; set; }

        public Guid ID
        {
            get { return AuditRecord.ID; }
        }

        public string Message
        {
            get { return AuditRecord.Message; }
        }

        public string Operation
        {
            get { return AuditRecord.Operation; }
        }

        public string Operator
        {
            get
            {
                // A record without an identity shows an empty operator rather than null.
                if (AuditRecord.Identity != null)
                    return AuditRecord.Identity.Name;
                else
                    return "";
            }
        }

        public AuditItemOperationResult Result
        {
            get { return AuditRecord.Result; }
        }

        public DateTime DateModified
        {
            // The parsers in AuditRecordsViewModel store UTC. This local value drives the default
            // sort and the exported timestamps.
            get { return AuditRecord.TimeStamp.ToLocalTime(); }
        }
        #endregion Properties
    }
}
