/*
 * Usage record kept by Session; Attach is the reference it passes to DeleteFile and PutRecord.
 */
namespace Pridabex.LIMS.Models
{
    public class Record
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Attach { get; set; }
    }
}
