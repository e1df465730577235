using System.Threading.Tasks;

namespace DaltaRex
{
	/// <summary>
	/// A screen whose list loads page by page as OnScrollListener reaches its end.
	/// </summary>
	public interface IPagedListViewContainer
	{
		bool isLoading { get; }
		bool LastRowReached { get; }
		Task AddNewPage ();
	}

	/// <summary>
	/// An activity that hosts a list.
	/// </summary>
	public interface IListViewContainerActivity
	{
	}
}
