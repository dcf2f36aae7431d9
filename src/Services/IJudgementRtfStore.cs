/*
 * Declares an index-present flag and RTF text retrieval by judgement id.
 */
namespace Talromex.Services
{
    public interface IJudgementRtfStore
    {
        bool IndexExists { get; }

        string GetRtf(string judgementId);
    }
}
