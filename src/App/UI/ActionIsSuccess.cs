/*
 * Declares a callback that receives only a boolean success flag.
 */
namespace App.UI
{
    public delegate void ActionIsSuccess(bool isSuccess);
}
