/*
 * Gives the current AppConfiguration and stores a given one through Save.
 */
using CalleZo.DataTransferObjects;

namespace CalleZo.Interfaces;

public interface IConfigurationManager
{
    AppConfiguration AppConfiguration { get; set; }

    void Save(AppConfiguration configuration);
}
