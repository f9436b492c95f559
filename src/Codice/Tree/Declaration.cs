/*
 * Declarations hold the source text a parsed node covers. A ContainerDeclaration also holds the
 * text that follows its children, so TreeNode can rebuild the enclosing text around nested nodes.
 */
namespace Codice.Tree
{
    public class Declaration
    {
        public Declaration(string text)
        {
            mText = text;
        }

        public string Text
        {
            get { return mText; }
        }

        string mText;
    }

    /// <summary>
    /// A declaration that encloses children: Text comes before them and EndText after them.
    /// </summary>
    public class ContainerDeclaration : Declaration
    {
        public ContainerDeclaration(string text, string endText) : base(text)
        {
            mEndText = endText;
        }

        public string EndText
        {
            get { return mEndText; }
        }

        /// <summary>
        /// A plain type test, so it is false for null and true for any subclass.
        /// </summary>
        public static bool IsContainer(Declaration declaration)
        {
            return declaration is ContainerDeclaration;
        }

        string mEndText;
    }
}
