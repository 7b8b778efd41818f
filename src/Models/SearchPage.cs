/*
 * Carries one paged list request and its answer in the same object: the caller sets page, size,
 * filters and sort fields, and GetAllByDataTableFormatAsync fills in the totals, paging flags and
 * Data before returning it.
 */
namespace Models
{
    public class SearchPage
    {
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        /// <summary>
        /// 0 applies no status filter; 1 keeps active rows and any other value inactive ones.
        /// </summary>
        public int Status { get; set; }
        public string? SearchTerm { get; set; }
        public string? Sort { get; set; }
        public string? SortKey { get; set; }
        public int FilterBy { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
        public bool HasNext { get; set; }
        public bool HasPrevious { get; set; }
        public object? Data { get; set; }
        public string? SortColumn { get; set; }
        public string? SortOrder { get; set; }
        public string? SortColumn1 { get; set; }
        public string? SortOrder1 { get; set; }
        public string? SortColumn2 { get; set; }
        public string? SortOrder2 { get; set; }
        public string? SortColumn3 { get; set; }
        public string? SortOrder3 { get; set; }
        public int RecordTotalCount { get; set; }
        public object? ResponseData { get; set; }
    }
}
