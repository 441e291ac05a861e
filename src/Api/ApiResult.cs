/*
 * One server answer: its HTTP status, the decoded value and an error text; Success holds for
 * statuses 200 to 299.
 */
namespace Pridabex.LIMS.Api
{
    public class ApiResult<T>
    {
        public int Status { get; set; }
        public T Value { get; set; }
        public string Error { get; set; }
        public bool Success { get { return this.Status >= 200 && this.Status < 300; } }
    }
}
