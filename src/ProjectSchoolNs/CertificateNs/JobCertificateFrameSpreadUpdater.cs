/*
 * Spreads job-based ability growth and certificate progress for characters over several frames,
 * handling a batch of staff per call. For each attending staff member with a main job slot, it
 * measures the time since that staff's last visit and grows the slot's ability when the slot
 * requires it. It then looks up the certificate families tied to the slot's organization template
 * and job name and advances one certificate in each family. The time counter accumulates across
 * Update calls and is stamped on each staff member as it is visited.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.CertificateNs
{
    public class JobCertificateFrameSpreadUpdater : FrameSpreadUpdater<CharacterEntity>
    {
        private float time;

        public JobCertificateFrameSpreadUpdater(IReadOnlyList<CharacterEntity> listToUpdate) : base(listToUpdate, null)
        {
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            // Advanced after base.Update, so any work the base does during this call sees the
            // previous total.
            time += deltaTime;
        }

        protected override int UpdateElements(float deltaTime)
        {
            int updatedCount = 0;
            var jobCertificateTypes = Module<CultivationModule>.Instance.orgJobCertificateTypeDict;
            var certificatesByType = Module<CultivationModule>.Instance.certificateBigTypeDict;
            // Only staff that reach the end of the loop body count toward elementsPerUpdate.
            // Skipped entries advance currentIndex without using the budget.
            while (updatedCount < elementsPerUpdate && currentIndex < listToUpdate.Count)
            {
                var entity = listToUpdate[currentIndex++];
                if (!(entity.Job is Staff staff))
                {
                    continue;
                }

                float lastUpdate = staff.LastUpdateJobCertificate;
                // Stamped before the attendance check, so time spent absent is never credited on a
                // later visit.
                staff.LastUpdateJobCertificate = time;
                if (!entity.IsAttendance)
                {
                    continue;
                }

                var jobSlot = staff.MainJobSlot;
                if (jobSlot == null)
                {
                    continue;
                }

                // On a first visit (stamp 0 or less) this frame's delta is used; otherwise, for
                // example stamped at 10 and now 14, elapsed is 4.
                float elapsed = lastUpdate <= 0 ? deltaTime : time - lastUpdate;
                if (jobSlot.needAbility && jobSlot.abilityGrowSpeed > 0)
                {
                    staff.AddAbilityValueFromType(jobSlot.abilityType, jobSlot.abilityGrowSpeed * elapsed);
                }

                var key = new OrgJobCertificateKey
                {
                    Id = jobSlot.Organization.TemplateId,
                    JobName = jobSlot.JobSlotNameI18n.Value,
                };
                if (!jobCertificateTypes.TryGetValue(key, out var bigTypes))
                {
                    continue;
                }

                foreach (var bigType in bigTypes)
                {
                    var certificates = certificatesByType[bigType];
                    CertificateData current = null;
                    // Ends on the last certificate, in the family's order, that the staff holds.
                    foreach (var certificate in certificates)
                    {
                        if (staff.Certificates.ContainsKey(certificate.Id))
                        {
                            current = certificate;
                        }
                    }

                    // Example family A, B, C: holding nothing adds to A, and holding A not yet
                    // unlocked adds to A. Holding only A, unlocked, adds to B, and holding C
                    // unlocked adds nothing.
                    if (current == null)
                    {
                        if (elapsed > 0)
                        {
                            staff.ModifyCertificateValue(certificates[0].Id, certificates[0].Speed * elapsed, CertificateSourceType.Job);
                        }
                        continue;
                    }

                    var item = staff.Certificates[current.Id];
                    if (current == certificates[certificates.Count - 1] && item.State == CertificateState.Unlock)
                    {
                        continue;
                    }

                    if (item.State != CertificateState.Unlock)
                    {
                        staff.ModifyCertificateValue(current.Id, current.Speed * elapsed, CertificateSourceType.Job);
                    }
                    else
                    {
                        int nextIndex = certificates.IndexOf(current) + 1;
                        if (nextIndex < certificates.Count)
                        {
                            staff.ModifyCertificateValue(certificates[nextIndex].Id, certificates[nextIndex].Speed * elapsed, CertificateSourceType.Job);
                        }
                    }
                }
                updatedCount++;
            }
            return updatedCount;
        }
    }
}
