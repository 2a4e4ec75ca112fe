/*
 * Declares a single parameterless Start method with no result.
 */
namespace Elvilia.Tutorials
{
  public interface ITutorial
  {
    void Start();
  }
}
