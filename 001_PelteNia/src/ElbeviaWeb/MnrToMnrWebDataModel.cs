using System.Collections.Generic;
using ClassLibrary.GlobalModels;

namespace ElbeviaWeb.DataModel.Data
{
    /// <summary>
    /// One push to ElbeviaWeb: a list per replicated table, named after the table's row type and
    /// filled by name (PelteNiaSync.SyncParentOnly / SyncChildsOnly / CheckChunk).
    /// </summary>
    public class MnrToMnrWebDataModel
    {
        public List<MnrCurrency> MnrCurrency { get; set; }
        public List<MnrMaterial> MnrMaterial { get; set; }
    }
}
