/*
 * Lets a tool hand its images to a caller as a stream.
 */
using System.IO;

namespace TorraTra.Helper
{
    public interface ITools
    {
        Stream GetImages();
    }
}
