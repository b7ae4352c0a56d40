/*
 * Declares an interface whose one method, RequestToPost, returns a non-generic IEnumerator.
 */
namespace API {
	public interface APIInterface{
		System.Collections.IEnumerator RequestToPost();
	}
}
