// Stand-in for the AxlPlay package: FinishCastle1Level3Controller.cs imports its namespace and uses nothing from it.
namespace AxlPlay
{
}
