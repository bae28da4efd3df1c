/*
 * Lets an implementing type answer, through one bool method, whether an edit is mandatory.
 */
namespace Clay4Rhino.Commands
{
    public interface IMandatoryEdit
    {
        bool GetMandatoryEdit();
    }
}
