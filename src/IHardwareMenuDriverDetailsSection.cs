/*
 * Menu section that can pause, resume and be configured for a selected controller.
 */
using CalveVan;

public interface IHardwareMenuDriverDetailsSection
{
    void Pause();
    void Resume();
    void Configure(SerialController selectedController);
}
