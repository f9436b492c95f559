/*
 * Language kinds passed to ParserUtils.InitParser, which ignores the value.
 */
namespace Codice.Tree
{
    public enum Language
    {
        Code
    }
}
