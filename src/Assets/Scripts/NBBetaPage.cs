// The beta-test gate page; nothing starts it now.
public class NBBetaPage
{
    public void Update()
    {
    }
}
