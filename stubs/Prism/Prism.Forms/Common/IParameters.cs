// Stand-in for Prism (Prism.Forms), written from this app's callers: the read side of a
// parameter set, shared by navigation parameters.
namespace Prism.Common
{
    public interface IParameters
    {
        /// <summary>The first value under <paramref name="key"/> as <typeparamref name="T"/>; default(T) when the key is missing.</summary>
        T GetValue<T>(string key);
    }
}
