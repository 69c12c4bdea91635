// Stand-in do Nini (configuracao do OpenSimulator): so o tipo que o modulo recebe em Initialise.
namespace Nini.Config
{
    /// <summary>
    /// Empty here, unlike Nini's IConfigSource, which exposes Configs.
    /// </summary>
    public interface IConfigSource
    {
    }
}
