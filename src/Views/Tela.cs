using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace QuateVel.Views
{
    /// <summary>
    /// Montagem das telas feitas em código: pares de rótulo e campo numa TableLayoutPanel, grades
    /// com colunas declaradas, a barra de botões e as ligações com o modelo.
    /// </summary>
    internal static class Tela
    {
        public static TableLayoutPanel Painel(int pares)
        {
            var painel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = pares * 2, Padding = new Padding(6) };

            for (int i = 0; i < pares; i++)
            {
                painel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                painel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / pares));
            }

            return painel;
        }

        /// <summary>
        /// Acrescenta o rótulo e o campo, que ocupa a largura de "pares" pares. O rótulo fica no Tag
        /// do campo para que Visivel esconda os dois.
        /// </summary>
        public static T Campo<T>(this TableLayoutPanel painel, string rotulo, T campo, int pares = 1) where T : Control
        {
            var label = new Label { Text = rotulo, AutoSize = true, Anchor = AnchorStyles.Left };
            campo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            campo.Tag = label;
            painel.Controls.Add(label);
            painel.Controls.Add(campo);
            painel.SetColumnSpan(campo, pares * 2 - 1);
            return campo;
        }

        public static void Visivel(this Control campo, bool visivel)
        {
            campo.Visible = visivel;
            ((Control)campo.Tag).Visible = visivel;
        }

        public static void Lista(this ComboBox combo, object fonte, string texto, string valor)
        {
            combo.DisplayMember = texto;
            combo.ValueMember = valor;
            combo.DataSource = fonte;
        }

        /// <summary>
        /// Liga a propriedade do controle ao membro do modelo. Membro sem setter fica só para
        /// leitura; texto vai ao modelo ao sair do campo, marcações na hora e, nos combos, só a
        /// escolha do usuário, e não a seleção que a lista faz ao ser recarregada. Valores saem com
        /// duas casas e datas como dd/MM/yyyy.
        /// </summary>
        public static void Liga(this Control controle, object modelo, string membro, string propriedade = "Text")
        {
            var info = modelo.GetType().GetProperty(membro);
            var tipo = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
            var somenteLeitura = info.GetSetMethod() == null;
            var modo = somenteLeitura || controle is ComboBox ? DataSourceUpdateMode.Never
                : controle is TextBox ? DataSourceUpdateMode.OnValidation : DataSourceUpdateMode.OnPropertyChanged;
            var formato = tipo == typeof(decimal) ? "N2" : tipo == typeof(DateTime) ? "dd/MM/yyyy" : null;

            var ligacao = controle.DataBindings.Add(propriedade, modelo, membro, true, modo, controle is TextBox ? string.Empty : null, formato);

            // O Windows Forms do Mono não relê a ligação quando o modelo avisa a mudança
            if (modelo is INotifyPropertyChanged notificador)
            {
                notificador.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == membro)
                    {
                        ligacao.ReadValue();
                    }
                };
            }

            if (!somenteLeitura && controle is ComboBox combo)
            {
                combo.SelectionChangeCommitted += (s, e) => ligacao.WriteValue();
            }

            if (somenteLeitura && controle is TextBox texto)
            {
                texto.ReadOnly = true;
            }
        }

        public static DataGridView Grade()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        public static DataGridViewColumn Coluna(this DataGridView grade, string propriedade, string titulo, string formato = null, DataGridViewColumn coluna = null)
        {
            coluna = coluna ?? new DataGridViewTextBoxColumn();
            coluna.Name = propriedade;
            coluna.DataPropertyName = propriedade;
            coluna.HeaderText = titulo;
            coluna.DefaultCellStyle.Format = formato;
            grade.Columns.Add(coluna);
            return coluna;
        }

        public static Button Botao(string texto, Action acao)
        {
            var botao = new Button { Text = texto, AutoSize = true };
            botao.Click += (s, e) => acao();
            return botao;
        }

        public static Button Botao(string texto, DialogResult resultado)
        {
            return new Button { Text = texto, AutoSize = true, DialogResult = resultado };
        }

        /// <summary>
        /// Dá título e tamanho ao formulário e põe os botões numa barra no pé, alinhados à direita.
        /// O conteúdo vem na ordem de encaixe: primeiro o que preenche o espaço que sobra.
        /// </summary>
        public static void Monta(this Form form, string titulo, int largura, int altura, Control[] botoes, params Control[] conteudo)
        {
            var barra = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            barra.Controls.AddRange(Enumerable.Reverse(botoes).ToArray());

            form.Text = titulo;
            form.ClientSize = new Size(largura, altura);
            form.StartPosition = FormStartPosition.CenterParent;
            form.Controls.AddRange(conteudo);
            form.Controls.Add(barra);
        }
    }
}
