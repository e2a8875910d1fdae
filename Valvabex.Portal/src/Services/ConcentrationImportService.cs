/*
 * Imports concentration measurements in two stages. GenerateSampleInfos groups the raw rows by
 * sample and flags each sample that already has an active row, so the caller can choose what to
 * activate. ImportSampleInfos then creates one new dataset for the assay, inserts every sample in
 * a single batch and activates the chosen ones one at a time, each through the repository's
 * Activate transaction. Progress goes to the optional LogDelegate.
 */
using Valvabex.Portal.Concentration;
using Valvabex.Portal.Model;
using Valvabex.Portal.Repository;

using System;
using System.Collections.Generic;
using System.Linq;


namespace Valvabex.Portal.Services
{

    public class ConcentrationImportService
    {
        private readonly AssayRepository m_assayRepo;
        private readonly ConcentrationDataSetRepository m_dataSetRepo;
        private readonly SampleConcentrationRepository m_sampleRepo;

        /// <summary>
        /// It may stay null, and messages are then dropped.
        /// </summary>
        public Action<string> LogDelegate { get; set; }
        private void LogMessage(string message)
        {
            LogDelegate?.Invoke(message);
        }

        public ConcentrationImportService(AssayRepository assayRepo,
                                          ConcentrationDataSetRepository dataSetRepo,
                                          SampleConcentrationRepository sampleRepo)
        {
            m_assayRepo = assayRepo;
            m_dataSetRepo = dataSetRepo;
            m_sampleRepo = sampleRepo;
        }

        /// <summary>
        /// toImport is enumerated several times, once when grouping and once when listing targets,
        /// so it should be a repeatable sequence. Every distinct target is checked against the
        /// assay before any sample info is built.
        /// </summary>
        public IEnumerable<SampleConcentrationInfo> GenerateSampleInfos(
            Guid assayID, IEnumerable<ImportData> toImport)
        {
            var bySample = toImport.GroupBy(i => i.SampleID);
            var uniqTargets = toImport.Select(i => i.Target)
                                      .Distinct();

            var assay = m_assayRepo.GetAssayByID(assayID);
            assay.VeriyfTargets(uniqTargets);

            var infos = new List<SampleConcentrationInfo>();
            foreach (var sample in bySample)
            {
                string sampleID = sample.Key;

                Guid existingID = m_sampleRepo.GetActiveID(sampleID, assayID);

                var info = new SampleConcentrationInfo()
                {
                    SampleID = sampleID,
                    IsReplicate = existingID != Guid.Empty
                };
                // A sample that already has an active row defaults to not being activated, so an
                // import does not replace it unless the caller sets the flag. A new sample is
                // activated by default.
                info.ActivateOnImport = !info.IsReplicate;

                foreach (var target in sample)
                {
                    info.ConcentrationList.Add(
                        new ConcentrationInfo()
                        {
                            Target = target.Target,
                            Value = target.Concentration
                        }
                    );
                }

                infos.Add(info);
            }
            return infos;
        }

        public void ImportSampleInfos(Guid assayID, IEnumerable<SampleConcentrationInfo> samples)
        {
            var assay = m_assayRepo.GetAssayByID(assayID);

            LogMessage(string.Format("Adding new dataset for assay: {0}", assay.Name));

            // One dataset is created and stored per call, and every imported sample is attached to
            // it.
            var dataset = assay.CreateConcentrationDataSet();
            m_dataSetRepo.Add(dataset);

            var toAdd = new List<SampleConcentration>();
            var toActivate = new List<SampleConcentration>();
            // samples is enumerated twice, here and in the loop, so a lazy sequence runs twice.
            LogMessage(string.Format("Importing all as deactivated: {0}", samples.Count()));
            foreach (var info in samples)
            {
                var concentrations = new List<ConcentrationData>();
                foreach (var concentrationInfo in info.ConcentrationList)
                {
                    var data = assay.CreateConcentrationData(concentrationInfo.Target,
                                                             concentrationInfo.Value);
                    concentrations.Add(data);
                }

                LogMessage(string.Format("Adding sample: {0}", info.SampleID));
                // The final argument is true for every sample; the log message above describes all
                // samples as imported deactivated, and activation happens afterwards.
                var sample = dataset.CreateSample(info.SampleID, concentrations, "", true);
                toAdd.Add(sample);

                if (info.ActivateOnImport)
                {
                    toActivate.Add(sample);
                }
            }
            // All samples are inserted in one repository transaction before any activation,
            // because activation updates rows that must already exist.
            m_sampleRepo.Add(toAdd);

            LogMessage(string.Format("Activate based on user selections: {0}", toActivate.Count));
            // Each activation runs in its own transaction, so a failure partway leaves the earlier
            // activations in place.
            foreach (var active in toActivate)
            {
                Activate(assayID, active.ID, active.SampleID);
            }
        }

        public void Activate(Guid assayID, Guid toActivateID, string sampleID)
        {
            LogMessage(string.Format("Activating id:${0}, deactivating for sample: {1} on assay id: {2}", toActivateID, sampleID, assayID));
            m_sampleRepo.Activate(assayID, toActivateID, sampleID);
        }

    }
}
