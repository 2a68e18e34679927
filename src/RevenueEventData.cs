/// <summary>
/// Money taken for a purchase, in cents.
/// </summary>
public class RevenueEventData
{
	internal readonly int m_amount_in_cents;

	public RevenueEventData(int amount_in_cents)
	{
		m_amount_in_cents = amount_in_cents;
	}
}
