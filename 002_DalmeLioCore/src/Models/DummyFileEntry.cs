/*
 * A file entry whose account id is fixed at -1 by its constructor, with nothing else added.
 */
using Newtonsoft.Json;
using DalmeLio.Core.Base;

namespace DalmeLio.Core.Models
{
    [System.Serializable]
    public class DummyFileEntry : FileEntryBase
    {
		public DummyFileEntry() : base(-1)
		{
		}
    }
}
