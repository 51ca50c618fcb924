// Stand-in for the ootii message dispatcher's namespace (com.ootii.Messages): the game only imports it.
namespace com.ootii.Messages
{
	internal static class NamespaceHolder
	{
	}
}
