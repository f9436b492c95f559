/*
 * Declares how source text becomes a TreeNode tree; ExternalParser's implementation returns null
 * when a parse fails.
 */
using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public interface IParser
    {
        TreeNode Parse(string text);
    }
}
