/*
 * Holds a global SVC store plus a dictionary of named SVC stores, and moves both to and from the
 * archive. A null archive context starts both empty, and so does any field missing from the
 * archived data.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.Serializtion.SVCNs;
using System;

namespace ProjectSchoolNs {
	[FrameworkNs.ModuleScene(0)]
	public class GlobalVariableModule : Module<GlobalVariableModule>, IArchiveableModule {
		private SVC svc;
		private SVCDictionary svcDictionary;
		public SVC SVC => svc;
		public bool TryGetSVC(string dictName, out SVC svc) {
			// Before any archive load there is no dictionary, so every lookup fails.
			if (svcDictionary == null) {
				svc = null;
				return false;
			}

			return svcDictionary.TryGetValue(dictName, out svc);
		}

		void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext) {
			if (archiveContext == null) {
				svc = new SVC();
				svcDictionary = new SVCDictionary();
				return;
			}

			var data = archiveContext.GetData<GlobalVariableArchiveData>();
			if (data.Svc != null) {
				svc = data.Svc.GenericClone();
			} else {
				svc = new SVC();
			}

			if (data.SvcDictionary != null) {
				svcDictionary = data.SvcDictionary.GenericClone();
			} else {
				svcDictionary = new SVCDictionary();
			}
		}

		void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext) {
			// Nothing is written until a load has created svc.
			if (svc == null) {
				return;
			}
			var data = archiveContext.GetData<GlobalVariableArchiveData>();
			data.Svc = svc.GenericClone();
			data.SvcDictionary = svcDictionary.GenericClone();
		}

		[Serializable]
		[ArchiveDataIdentity("Variable.Global")]
		class GlobalVariableArchiveData : ArchiveData {
			public SVC Svc;
			public SVCDictionary SvcDictionary;
		}
	}
}
