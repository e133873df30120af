// Keeps the last few values added and gives their average, to smooth a jittery reading
public class SmoothingBagFloat
{
	private float[] m_values;
	private int m_count;
	private int m_next;

	public SmoothingBagFloat(int size)
	{
		m_values = new float[size];
	}

	public void Add(float value)
	{
		m_values[m_next] = value;
		m_next = (m_next + 1) % m_values.Length;

		if (m_count < m_values.Length)
			m_count++;
	}

	public float Average
	{
		get
		{
			if (m_count == 0)
				return 0.0f;

			float total = 0.0f;
			for (int i = 0; i < m_count; i++)
			{
				total += m_values[i];
			}

			return total / m_count;
		}
	}
}
