/*
 * Holds a parsed tree and rebuilds source text from it. Each node adds its declaration's text, and
 * a container node wraps its children's text with its end text. Children starts as an empty list
 * and is never null.
 */
using System.Collections.Generic;
using System.Text;

namespace Codice.Tree
{
    public class TreeNode
    {
        public TreeNode(Declaration declaration)
        {
            mDeclaration = declaration;
        }

        public Declaration Declaration
        {
            get { return mDeclaration; }
        }

        /// <summary>
        /// May hold null entries; they are skipped when the text is rebuilt.
        /// </summary>
        public List<TreeNode> Children
        {
            get { return mChildren; }
        }

        public bool HasChildren
        {
            // Null entries count too, so this can be true when no child text is rebuilt.
            get { return mChildren.Count > 0; }
        }

        /// <summary>
        /// Example: a container with Text "class A {\r\n", one child "  x = 1\n" and EndText "}\n"
        /// gives "class A {\n  x = 1\n}\n" with normalizing on; only CRLF pairs are replaced, and a
        /// lone "\r" stays.
        /// </summary>
        public string GetFullText(bool bNormalizeEOLs)
        {
            StringBuilder builder = new StringBuilder();
            AppendFullText(builder);

            if (!bNormalizeEOLs)
                return builder.ToString();

            return builder.Replace(WINDOWS_EOL, UNIX_EOL).ToString();
        }

        void AppendFullText(StringBuilder builder)
        {
            builder.Append(mDeclaration.Text);

            // Children under a plain declaration are ignored even when the list has entries.
            if (!ContainerDeclaration.IsContainer(mDeclaration))
                return;

            foreach (TreeNode child in mChildren)
            {
                if (child != null)
                    child.AppendFullText(builder);
            }

            builder.Append(((ContainerDeclaration)mDeclaration).EndText);
        }

        const string WINDOWS_EOL = "\r\n";
        const string UNIX_EOL = "\n";

        Declaration mDeclaration;
        List<TreeNode> mChildren = new List<TreeNode>();
    }
}
