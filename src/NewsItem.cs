/*
 * One news card: its kind (shown in capitals), an optional date, a title and an optional body.
 */
namespace MuLauncher
{
    sealed class NewsItem
    {
        public string Kind;
        public string Date;
        public string Title;
        public string Body;
    }
}
